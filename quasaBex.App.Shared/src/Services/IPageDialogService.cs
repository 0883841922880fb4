/*
 * Declares alert, action sheet and prompt dialogs as async calls, plus a platform-neutral
 * KeyboardType for prompt input.
 */
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);

        /// <summary>
        /// Defaults are OK and Cancel buttons, no placeholder, maxLength -1, the Default keyboard
        /// and empty initial text; the string result carries the prompt's answer.
        /// </summary>
        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
           int maxLength = -1, KeyboardType keyboardType = KeyboardType.Default, string initialValue = "");
    }

    public enum KeyboardType
    {
        Chat, Default, Email, Numeric, Plain, Telephone, Text, Url
    }
}
