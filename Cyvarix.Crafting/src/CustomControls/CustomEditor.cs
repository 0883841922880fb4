/*
 * Extends Editor so it re-measures on every text change and can focus itself with all its text
 * selected. Focus-and-select runs once on the first valid size allocation that happens while
 * ClickHandler reports an active click. It also runs whenever a LetteringElementMessage with text
 * EnableTextEditor arrives. The subscription is made from OnSizeAllocated and is guarded so each
 * instance registers only once.
 */
using System;
using System.ComponentModel;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui.Platform;
using Mopups.Hosting;
using CommunityToolkit.Mvvm.Messaging;

namespace Cyvarix.Crafting.CustomControls
{
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Stays true until a valid allocation coincides with an active click; only then is it
        /// cleared, so that path runs at most once per instance.
        /// </summary>
        private bool _isFirstSizeAllocation = true;

        public CustomEditor()
        {
            TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Lets the layout compute a new size as the text grows or shrinks.
            InvalidateMeasure();
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Check if the size allocation is valid
            if (width <= 0 || height <= 0)
            {
                // Wait for the next size allocation
                return;
            }
            
            // Selection starts at 0 with the full text length, selecting everything; null text
            // gives length 0.
            if (_isFirstSizeAllocation == true && ClickHandler.Instance.IsClickActive)
            {
                Focus();
                CursorPosition = 0;
                SelectionLength = Text?.Length ?? 0;

                _isFirstSizeAllocation = false;
            }

            try
            {
                // WeakReferenceMessenger throws when the same recipient registers twice for one
                // message type, so this check stops repeated size allocations from registering
                // again.
                if (!CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.IsRegistered<LetteringElementMessage>(this))
                {
                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<LetteringElementMessage>(
                        this,
                        (recipient, message) =>
                        {
                            if(message.LetteringMessage == "EnableTextEditor")
                            {
                                Focus();
                                CursorPosition = 0;
                                SelectionLength = Text?.Length ?? 0;
                            }
                        });
                    
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
