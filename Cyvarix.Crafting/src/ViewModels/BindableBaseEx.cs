/*
 * Base view model that adds a help mode to pages. Toggling help mode changes the help button
 * colours and enables HelpCommand; running that command opens a help popup for the given id and
 * then leaves help mode. The help button colours also depend on AppColors, so the class subscribes
 * to the static AppColorsIsUpdated event and raises change notifications for both colour
 * properties whenever the app colours change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.ViewModels
{
	public class BindableBaseEx : ObservableObject
	{
		WeakReference<BindableBaseEx> _weakSelf;

		protected readonly INavigationService _navigation;

		// is help mode active?
		bool _isInHelpMode = false;

		protected BindableBaseEx(INavigationService navigation)
		{
			_navigation = navigation;

			var weakSelf = new WeakReference<BindableBaseEx>(this);
			_weakSelf = weakSelf;
			// The handler captures only the local weak reference, not this, so the static event
			// alone does not keep the view model alive.
			AppColors.AppColorsIsUpdated += pass => HandleAppColorsChanged(weakSelf);
		}

		~BindableBaseEx()
		{
			AppColors.AppColorsIsUpdated -= pass => HandleAppColorsChanged(_weakSelf);
		}

		static void HandleAppColorsChanged(WeakReference<BindableBaseEx> weakSelf)
		{
			// If the view model has already been collected, the colour change is ignored.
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
			// OnHelpActivated runs only when help mode is switched on, not when it is switched
			// off.
			IsInHelpMode = !IsInHelpMode;

			if (IsInHelpMode)
			{
				OnHelpActivated();
			}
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
				// SetProperty notifies only on a real change, but the two colour notifications are
				// raised on every set.
				SetProperty(ref _isInHelpMode, value, nameof(IsInHelpMode));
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
			// Within the double-tap window a second tap is ignored, so the popup does not open
			// twice.
			if (ClickHandler.Instance.IsDoubleClick())
			{
				return;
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

		protected virtual void OnHelpActivated()
		{

		}

		private async Task ShowHelpPopup(string sid)
		{
			// This reserved id toggles help mode instead of opening a popup.
			if (sid?.Equals("not_a_helpid_toggle_help_mode") == true)
			{
				OnToggleHelpMode();
				return;
			}

			try
			{
				// Preferences are resolved from the running app's service provider; any failure
				// here or in the popup is swallowed, so OnHelp still clears help mode afterwards.
				var mauiContext = Application.Current.Handler.MauiContext;
				var preferences = mauiContext.Services.GetService<IPreferences>();

				var viewmodel = HelpButtonPopupViewModel.GenerateVM(preferences);
				await viewmodel.GeneratePopup(new Dictionary<string, object>
						{
							{HelpButtonDialogViewModel.IdUrlKey, sid }
						});
			}
			catch
			{
			}
		}
	}
}
