/*
 * Backs a generic two-button prompt whose buttons default to localized Yes and No texts. The left
 * button raises RequestClose with CommonDialogResult true and the right button with false, each
 * wrapped in a PopupClosedEventArgs. OnDialogOpened takes the text to show from the
 * CommonDialogMessage entry and ignores a null dictionary or a missing key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui;

namespace Cyvarix.Crafting.ViewModels.SharedPrompts
{
    public class CommonDialogViewModel : ObservableObject
    {
        private readonly II18n _i18n;

        public CommonDialogViewModel(II18n i18n)
        {
            _i18n = i18n;
            // These are only defaults; callers can overwrite both texts after construction through
            // the public setters.
            LeftButtonText = _i18n.GetString2(LanguageKeys.common_btn_yes, "Yes");
            RightButtonText = _i18n.GetString2(LanguageKeys.common_btn_no, "No");
        }

        public event EventHandler<PopupClosedEventArgs> RequestClose
        {
            add => finishedEventManager.AddEventHandler(value);
            remove => finishedEventManager.RemoveEventHandler(value);
        }

        public IRelayCommand LeftButtonCommand => new RelayCommand(OnLeftButton);
        public IRelayCommand RightButtonCommand => new RelayCommand(OnRightButton);

        private string _leftButtonText;
        private string _rightButtonText;
        private string _message;

        public string LeftButtonText
        {
            get => _leftButtonText;
            set => SetProperty(ref _leftButtonText, value);
        }

        public string RightButtonText
        {
            get => _rightButtonText;
            set => SetProperty(ref _rightButtonText, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>
        /// Holds RequestClose handlers weakly, so a subscribed page is not kept alive by this view
        /// model alone.
        /// </summary>
        private readonly WeakEventManager finishedEventManager = new WeakEventManager();

        private void OnLeftButton()
        {
            finishedEventManager.HandleEvent(this, new PopupClosedEventArgs(new Dictionary<string, object> { { "CommonDialogResult", true } }, false), nameof(RequestClose));
        }

        private void OnRightButton()
        {
            finishedEventManager.HandleEvent(this, new PopupClosedEventArgs(new Dictionary<string, object> { { "CommonDialogResult", false } }, false), nameof(RequestClose));
        }

        public void OnDialogOpened(Dictionary<string, object> parameters)
        {
            if (parameters == null) return;

            // Message keeps its previous value when the key is missing.
            if (parameters.TryGetValue("CommonDialogMessage", out string message))
            {
                Message = message;
            }
        }
    }
}
