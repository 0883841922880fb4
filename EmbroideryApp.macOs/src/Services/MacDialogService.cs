/*
 * Provides IPageDialogService on macOS. Each action-sheet and alert overload is passed unchanged
 * to an injected IPageDialogService. DisplayPromptAsync is built here instead: an NSAlert with a
 * text-field accessory runs as a sheet on the key window. The Task it returns completes from the
 * sheet's callback with the entered text, or with null. PaddedTextFieldCell insets where that
 * field draws its text.
 */
using System;
using System.Threading.Tasks;
using AppKit; // for NSAlert

using Prism.AppModel;
using Prism.Services;

namespace EmbroideryApp.macOs.Services
{
    public class MacDialogService : IPageDialogService
    {
        /// <summary>
        /// Receives every call except DisplayPromptAsync with the same arguments; its returned Task
        /// is handed back as is.
        /// </summary>
        private readonly IPageDialogService _pageDialogService;

        public MacDialogService(IPageDialogService pageDialogService)
        {
            _pageDialogService = pageDialogService;
        }


        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return _pageDialogService.DisplayActionSheetAsync(title, cancelButton, destroyButton, otherButtons);
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, FlowDirection flowDirection, params string[] otherButtons)
        {
            return _pageDialogService.DisplayActionSheetAsync(title, cancelButton, destroyButton, flowDirection, otherButtons);
        }

        public Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            return _pageDialogService.DisplayActionSheetAsync(title, buttons);
        }

        public Task DisplayActionSheetAsync(string title, FlowDirection flowDirection, params IActionSheetButton[] buttons)
        {
            return _pageDialogService.DisplayActionSheetAsync(title, flowDirection, buttons);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return _pageDialogService.DisplayAlertAsync(title, message, acceptButton, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton, FlowDirection flowDirection)
        {
            return _pageDialogService.DisplayAlertAsync(title, message, acceptButton, cancelButton, flowDirection);
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return _pageDialogService.DisplayAlertAsync(title, message, cancelButton);
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton, FlowDirection flowDirection)
        {
            return _pageDialogService.DisplayAlertAsync(title, message, cancelButton, flowDirection);
        }

        /// <summary>
        /// Returns at once; the Task completes only when the sheet is dismissed, with the field's
        /// text for the accept button and null for any other response.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
          string placeholder = null, int maxLength = -1, KeyboardType keyboardType = KeyboardType.Default, string initialValue = "")
        {
            var tcs = new TaskCompletionSource<string>();

            // NSAlert must be run on the main thread
            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = message,
                MessageText = title
            };

            // Button order sets the response codes: cancel, added first, answers 1000, and accept,
            // added second, answers 1001.
            alert.AddButton(cancel);
            // Kept so the Changed handler can enable or disable the accept button.
            var okButton = alert.AddButton(accept);

            // Create a single-line text field for input
            var textField = new NSTextField
            {
                StringValue = initialValue?.ToString() ?? string.Empty,
                BackgroundColor = NSColor.TextBackground
            };
            // Set custom frame size for the text field
            textField.SetFrameSize(new CoreGraphics.CGSize(200, 35));

            if (textField != null)
            {
                // The field's value and bordered and editable flags are held by its cell, so they
                // are set again after the cell is replaced.
                textField.Cell = new PaddedTextFieldCell()
                {
                    LeftPadding = 10,
                    TopPadding = 5
                };
                textField.Bordered = true;
                textField.Editable = true;
                textField.StringValue = initialValue?.ToString() ?? string.Empty;
                textField.LineBreakMode = NSLineBreakMode.TruncatingTail;
                textField.UsesSingleLineMode = true;

                // Runs on each edit, so the accept button stays enabled for an empty initial value
                // until the user types; a field holding only spaces disables it.
                textField.Changed += (sender, e) =>
                {
                    okButton.Enabled = !String.IsNullOrWhiteSpace(textField.StringValue);
                };
            }

            alert.AccessoryView = textField;

            alert.BeginSheetForResponse(NSApplication.SharedApplication.KeyWindow, (result) =>
            {
                // 1001 is the accept button because cancel was added first.
                if (result == 1001) // NSAlertSecondButtonReturn
                {
                    tcs.TrySetResult(textField.StringValue);
                }
                else
                {
                    tcs.TrySetResult(null);
                }
                // The alert is released once its sheet has answered, not while it is still shown.
                alert.Dispose();
            });

            // Completed by the sheet callback through TrySetResult, so only the first result
            // counts.
            var task = tcs.Task;
            return task;
        }
    }
    /// <summary>
    /// A text cell that shifts its drawing area right and down by the paddings; the prompt uses 10
    /// and 5 instead of the defaults.
    /// </summary>
    public class PaddedTextFieldCell : NSTextFieldCell
    {
        public nfloat LeftPadding { get; set; } = 10f;
        public nfloat TopPadding { get; set; } = 10f;

        /// <summary>
        /// Used by the native side when it wraps an existing cell object in a managed instance.
        /// </summary>
        public PaddedTextFieldCell(IntPtr handle) : base(handle)
        {
        }

        public PaddedTextFieldCell() : base()
        {
        }

        /// <summary>
        /// Example: bounds (0, 0, 200, 35) with paddings 10 and 5 become (10, 5, 190, 30) before
        /// the base cell adjusts them; the right and bottom edges stay in place.
        /// </summary>
        public override CoreGraphics.CGRect DrawingRectForBounds(CoreGraphics.CGRect rect)
        {
            // Adjust X by LeftPadding, potentially Y if needed
            var paddedRect = new CoreGraphics.CGRect(rect.X + LeftPadding, rect.Y + TopPadding, rect.Width - LeftPadding, rect.Height - TopPadding);
            return base.DrawingRectForBounds(paddedRect);
        }
    }
}
