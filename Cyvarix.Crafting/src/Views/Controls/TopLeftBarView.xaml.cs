/*
 * Turns coach-mark messages into on-screen positions for this toolbar frame. The constructor
 * subscribes once to CoachMarksMessenger. Each message re-reads the bounds of fixed children of
 * parent_layout and converts their bottom-right corners into coordinates. For message index 2 or 5
 * it then raises TopLeftBarCoachmarksIndexChanged. Bounds stay cached in fields, so a missing
 * child leaves the earlier bounds, at first the default empty Rect, in use.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using System;
using System.Linq;

namespace Cyvarix.Crafting.Views.Controls
{
    public partial class TopLeftBarView : Frame
    {

        /// <summary>
        /// Raised only for message indices 2 and 5, always with false as the last argument; any
        /// other index recomputes positions but raises nothing.
        /// </summary>
        public event EventHandler<CoachMarksIndexChangedEventArgs> TopLeftBarCoachmarksIndexChanged;
        private double quickHelpCoachmarkPosX;
        private double quickHelpCoachmarkPosY;
        private double topLeftbarCoachmarksPosX;
        private double topLeftbarCoachmarksPosY;
        Rect quickHelpbounds;
        Rect topLeftToolbarBounds;

        public TopLeftBarView()
        {
            InitializeComponent();
            RegisterMessengers();

        }
        /// <summary>
        /// On Mac Catalyst and WinUI, child 2 gives the quick-help bounds and the top-left bounds
        /// are not read. Elsewhere, child 2 gives the top-left bounds and child 5 the quick-help
        /// bounds.
        /// </summary>
        private void CalculateViewBounds()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                // The count check makes sure index 2 exists before it is read.
                if (parent_layout.Children.Any() && parent_layout.Children.Count > 2)
                {
                    ToolbarButtonWithOverlay item = parent_layout.Children[2] as ToolbarButtonWithOverlay;
                    quickHelpbounds = item.Bounds;
                }
            }
            else
            {
                if (parent_layout.Children.Any() && parent_layout.Children.Count > 2)
                {
                    ToolbarButtonWithOverlay item = parent_layout.Children[2] as ToolbarButtonWithOverlay;
                    topLeftToolbarBounds = item.Bounds;
                }
                if (parent_layout.Children.Any() && parent_layout.Children.Count > 5)
                {
                    ToolbarButtonWithOverlay item = parent_layout.Children[5] as ToolbarButtonWithOverlay;
                    quickHelpbounds = item.Bounds;
                }
            }
            CalculateCoachmarkPositions();
        }

        private void RegisterMessengers()
        {
            try
            {
                // The IsRegistered check keeps a repeated call from registering twice. Any
                // exception from registering is swallowed.
                if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
                {
                    WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (recipient, message) =>
                    {
                        TriggerCoachMarkIndexChangedEvent(message.Index);
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        private void TriggerCoachMarkIndexChangedEvent(int index)
        {
            // Bounds are re-read on every message rather than once at construction, so the event
            // carries the layout as it stands at that moment.
            this.CalculateViewBounds();
            switch (index)
            {
                case 2:
                    TopLeftBarCoachmarksIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(topLeftbarCoachmarksPosX, topLeftbarCoachmarksPosY, false));
                    break;
                case 5:
                    TopLeftBarCoachmarksIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(quickHelpCoachmarkPosX, quickHelpCoachmarkPosY, false));
                    break;
            }
        }

        private void CalculateCoachmarkPositions()
        {
            // On Mac Catalyst the top-left position keeps its earlier values. For example,
            // quick-help bounds at (10,20) with size 30x40 give a position of (40,60).
            if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                this.topLeftbarCoachmarksPosX = this.topLeftToolbarBounds.Right;
                this.topLeftbarCoachmarksPosY = this.topLeftToolbarBounds.Bottom;
            }
            this.quickHelpCoachmarkPosX = this.quickHelpbounds.Right;
            this.quickHelpCoachmarkPosY = this.quickHelpbounds.Bottom;
        }
    }
}
