/*
 * Popup view model base that gives popups the same help mode as page view models: a toggle, help
 * button colours that follow IsInHelpMode and AppColors, and a HelpCommand that opens a help popup
 * and then leaves help mode. It stores values through the popup base's SetValue and offers no hook
 * for when help mode is turned on. The double-tap guard only blocks a second tap on platforms
 * other than Android. Errors while opening the help popup are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.PreBaked.AbstractClasses;
using Mopups.PreBaked.Interfaces;
using quasaBex.App.Shared.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.ViewModels
{
	public class BindablePopupBase : PopupViewModel<Dictionary<string, object>>
	{
		WeakReference<BindablePopupBase> _weakSelf;

		// is help mode active?
		bool _isInHelpMode = false;

		protected BindablePopupBase(IPreBakedMopupService popupService) : base(popupService)
		{
			_weakSelf = new WeakReference<BindablePopupBase>(this);
			var weakSelf = _weakSelf;
			// The handler captures only the weak reference, not this, so the static AppColors
			// event does not keep the popup view model alive.
			AppColors.AppColorsIsUpdated += pass => HandleAppColorsChanged(weakSelf);
		}

		~BindablePopupBase()
		{
			AppColors.AppColorsIsUpdated -= pass => HandleAppColorsChanged(_weakSelf);
		}

		static void HandleAppColorsChanged(WeakReference<BindablePopupBase> weakSelf)
		{
			// If the popup view model has already been collected, the colour change is ignored.
			if (weakSelf?.TryGetTarget(out var self) == true)
			{
				self.OnPropertyChanged("HelpButtonBackgroundColor");
				self.OnPropertyChanged("HelpButtonIconColor");
			}
		}

		public ICommand ToggleHelpMode => new Command(() =>
		{
			OnToggleHelpMode();
		});

		void OnToggleHelpMode()
		{
			IsInHelpMode = !IsInHelpMode;
		}

		public Color HelpButtonBackgroundColor
		{
			get
			{
				return (IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground"));
			}
		}

		public Color HelpButtonIconColor
		{
			get
			{
				return (IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor);
			}
		}

		public bool IsInHelpMode
		{
			get => _isInHelpMode;
			set
			{
				// Both colour notifications are raised on every set, even when the value does not
				// change.
				SetValue(ref _isInHelpMode, value, nameof(IsInHelpMode));
				OnPropertyChanged("HelpButtonBackgroundColor");
				OnPropertyChanged("HelpButtonIconColor");
			}
		}

		/// <summary>
		/// The command can run only while help mode is on.
		/// </summary>
		public IRelayCommand HelpCommand
			=> new RelayCommand<object>(
				async (helpViewID) => await OnHelp(helpViewID),
				(_) => this.IsInHelpMode);

		protected virtual async Task OnHelp(object helpViewID)
		{
			// On Android a detected double tap still goes on to open the popup; on other platforms
			// it returns early.
			if (ClickHandler.Instance.IsDoubleClick())
			{
				if (!DeviceInfo.Platform.Equals(DevicePlatform.Android))
				{
					return;
				}
			}

			// An enum id is passed on by its name; a string id is passed on as is; any other
			// parameter type does nothing and leaves help mode on.
			if (helpViewID is HelpView.ID helpViewId)
			{
				string sid = helpViewId.ToString();
				await ShowHelpPopup(sid);
				IsInHelpMode = false;
			}

			if (helpViewID is string stringID)
			{
				await ShowHelpPopup(stringID);
				IsInHelpMode = false;
			}
		}

		private async Task ShowHelpPopup(string sid)
		{
			// This reserved id toggles help mode instead of opening a popup.
			if (sid?.Equals("not_a_helpid_toggle_help_mode") == true)
			{
				OnToggleHelpMode();
				return;
			}

			// No try/catch here, so a missing handler, service provider or popup failure reaches
			// the caller, and help mode is then not cleared.
			var mauiContext = Application.Current.Handler.MauiContext;
			var preferences = mauiContext.Services.GetService<IPreferences>();

			var viewmodel = HelpButtonPopupViewModel.GenerateVM(preferences);
			await viewmodel.GeneratePopup(new Dictionary<string, object>
					{
						{HelpButtonDialogViewModel.IdUrlKey, sid }
					});
		}
	}
}
