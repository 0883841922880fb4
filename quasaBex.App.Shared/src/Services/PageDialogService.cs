/*
 * Forwards alert, action sheet and prompt requests to the current Shell's dialog methods. Alerts
 * and action sheets pass their arguments straight through, with action sheets fixed to
 * FlowDirection.MatchParent. Prompts first turn the app's KeyboardType into a MAUI Keyboard
 * through Map. Every public dialog method is virtual, so a subclass can replace any of them.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Services
{
	public class PageDialogService : IPageDialogService
	{
		public PageDialogService() { }
		/// <summary>
		/// Completes with true when the accept button is chosen and false for cancel.
		/// </summary>
		public virtual Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
		{
			return Shell.Current.DisplayAlert(title, message, acceptButton, cancelButton);
		}
		public virtual Task DisplayAlertAsync(string title, string message, string cancelButton)
		{
			return Shell.Current.DisplayAlert(title, message, cancelButton);
		}
		public virtual Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
		{
			// Completes with the text of the button the user picked.
			return Shell.Current.DisplayActionSheet(title, cancelButton, destroyButton, FlowDirection.MatchParent, otherButtons);
		}
		public virtual Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, quasaBex.App.Shared.Services.KeyboardType keyboardType = quasaBex.App.Shared.Services.KeyboardType.Default, string initialValue = "")
		{
			// Map runs before any dialog opens, so an unsupported keyboard type throws from this
			// call directly rather than through the returned task.
			var keyboard = Map(keyboardType);
			return Shell.Current.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
		}
		private Keyboard Map(quasaBex.App.Shared.Services.KeyboardType keyboardType)
		{
			// Each of the eight named values maps to the Keyboard of the same name; any other
			// value, such as an out-of-range cast, reaches the default branch and throws.
			switch (keyboardType)
			{
				case quasaBex.App.Shared.Services.KeyboardType.Chat:
					return Keyboard.Chat;
				case quasaBex.App.Shared.Services.KeyboardType.Default:
					return Keyboard.Default;
				case quasaBex.App.Shared.Services.KeyboardType.Email:
					return Keyboard.Email;
				case quasaBex.App.Shared.Services.KeyboardType.Numeric:
					return Keyboard.Numeric;
				case quasaBex.App.Shared.Services.KeyboardType.Plain:
					return Keyboard.Plain;
				case quasaBex.App.Shared.Services.KeyboardType.Telephone:
					return Keyboard.Telephone;
				case quasaBex.App.Shared.Services.KeyboardType.Text:
					return Keyboard.Text;
				case quasaBex.App.Shared.Services.KeyboardType.Url:
					return Keyboard.Url;
				default:
					throw new NotImplementedException($"The Keyboard Type value {keyboardType} is not supported. Please create and register an implementation of IKeyboardMapper to support this value.");
			}
		}
	}
}
