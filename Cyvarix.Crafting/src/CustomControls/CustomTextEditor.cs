using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Utility;

namespace Cyvarix.Crafting.CustomControls;

/// <summary>
/// Editor that selects its whole text when first laid out during an active click, or when an
/// "EnableTextEditor" lettering message arrives.
/// </summary>
public class CustomTextEditor : Editor
{
    #region CONSTRUCTOR

    /// <summary>
    /// Constructor for the custom text editor.
    /// </summary>
    public CustomTextEditor()
    {
    }

    #endregion CONSTRUCTOR

    #region FILE

    /// <summary>
    /// Cleared after the first select-all, so later resizes never reselect the text.
    /// </summary>
    private bool _isFirstSizeAllocation = true;

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Check if width and height are valid (greater than zero)
        if (width <= 0 || height <= 0)
        {
            // Exit early if dimensions are invalid
            return;
        }

        // Only selects when ClickHandler reports an active click; otherwise the flag stays set and
        // a later allocation can still select.
        if (_isFirstSizeAllocation && ClickHandler.Instance.IsClickActive)
        {
            Focus();
            CursorPosition = 0;
            // Selecting Text.Length from position 0 highlights everything; null text gives an
            // empty selection.
            SelectionLength = Text == null ? 0 : Text.Length;
            _isFirstSizeAllocation = false;
        }

        if (width > 0 && height > 0)
        {
            try
            {
                // Check if this CustomTextEditor instance is already registered
                if (!WeakReferenceMessenger.Default.IsRegistered<LetteringElementMessage>(this))
                {
                    WeakReferenceMessenger.Default.Register<LetteringElementMessage>(this, (recipient, message) =>
                    {
                        if (message.LetteringMessage == "EnableTextEditor")
                        {
                            // Dispatched because the message may arrive off the UI thread.
                            Dispatcher.Dispatch(EnableAndFocusEditor);
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Repeats the select-all from OnSizeAllocated for the messenger path.
    /// </summary>
    private void EnableAndFocusEditor()
    {
        //if not loaded, trying to access ui
        if (!IsLoaded) return;

        Focus();
        CursorPosition = 0;
        SelectionLength = Text == null ? 0 : Text.Length;
    }

    #endregion FILE
}
