/*
 * Drives a font chooser dialog: it lists every font from ICraftingFontProvider as selectable
 * items, marks the font passed in on open as selected, and reports the choice through
 * RequestClose. OnDialogOpened requires the FontItemKey parameter, selects the matching item or
 * the first one, and bumps NeedsScroll so the view can react on each open. Taps change
 * SelectedFontItem, whose setter keeps IsSelected true only on that item. CloseCmd with 0 raises
 * an empty result, and with 1 raises the selected font under FontItemKey. A help mode switches the
 * help button colors and enables HelpCommand, which opens a help popup.
 */
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Pages;
using Mopups.PreBaked.Pages.Base;
using Mopups.PreBaked.Services;
using Cyvarix.Crafting.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;
using static Cyvarix.Crafting.Views.HelpView;
using Microsoft.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.ViewModels.Modals
{
    public class CraftingFontDialogViewModel : ViewModelBase
    {
        private readonly INavigationService _navigation;
        /// <summary>
        /// Also raises changes for both help button colors, since they are computed from this flag.
        /// </summary>
        public bool IsInHelpMode { get => _IsInHelpMode;
            set
            { 
                SetProperty(ref _IsInHelpMode, value);
                OnPropertyChanged(nameof(HelpButtonBackgroundColor));
                OnPropertyChanged(nameof(HelpButtonIconColor));
            } 
        }
        private bool _IsInHelpMode;
        public ICommand ToggleHelpMode { get => new Microsoft.Maui.Controls.Command(() => { OnToggleHelpMode() ; }); }

        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        public Color HelpButtonBackgroundColor => IsInHelpMode
            ? AppColors.EmbroideryMenuButtonIconColor
            : AppColors.GetColor("PanelBackground");

        public Color HelpButtonIconColor => IsInHelpMode
            ? AppColors.EmbroideryMenuButtonActiveIconColor
            : AppColors.PrimaryTextColor;

        /// <summary>
        /// Executes only while help mode is on; once the help popup completes, help mode is
        /// switched off.
        /// </summary>
        public ICommand HelpCommand => new Command<object>(async helpViewID => await OnHelp(helpViewID), _ => this.IsInHelpMode);
        private async Task OnHelp(object helpViewID)
        {
            // Enum ids are passed by name and strings as given; other parameter types are ignored.
            switch (helpViewID)
            {
                case HelpView.ID hvid:
                    {
                        await OpenHelpCenter(hvid.ToString());
                        IsInHelpMode = false;
                        break;
                    }
                case string hvidStr:
                    {
                        await OpenHelpCenter(hvidStr);
                        IsInHelpMode = false;
                        break;
                    }
            }
        }

        private async Task OpenHelpCenter(string sid3)
        {
            // This sentinel id toggles help mode instead of opening a popup.
            if (sid3 ==  "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }

            var helpButtonDialogViewModel = HelpButtonPopupViewModel.GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<Microsoft.Maui.Storage.IPreferences>());
            _ = await helpButtonDialogViewModel.GeneratePopup(new Dictionary<string, object>
            {
                { HelpButtonDialogViewModel.IdUrlKey, sid3}
            });
        }
        /// <summary>
        /// Key under which the font goes into the dialog's parameters and comes back in its result.
        /// </summary>
        public static string FontItemKey => "FontItemKey";
        public bool DialogIsFinished { get => _DialogIsFinished; set => SetProperty(ref _DialogIsFinished, value); }
        /// <summary>
        /// A counter rather than a flag: each open increments it, so the value changes every time
        /// and a notification follows.
        /// </summary>
        public int NeedsScroll { get => _NeedScroll; set => SetProperty(ref _NeedScroll, value); }
        public IEnumerable<CraftingFontItem> FontItemsSource
        {
            get => _fontItemsSource;
            private set => SetProperty(ref _fontItemsSource, value); 
        }

        public event System.EventHandler<PopupClosedEventArgs> RequestClose
        {
            add => finishedEventManager.AddEventHandler(value);
            remove => finishedEventManager.RemoveEventHandler(value);
        }

        private readonly WeakEventManager finishedEventManager = new ();

        private readonly ICraftingFontProvider _fontProvider;
        private readonly II18n _i18n;

        private IEnumerable<CraftingFontItem> _fontItemsSource;
        private bool _DialogIsFinished;
        private int _NeedScroll;

        public CraftingFontDialogViewModel(ICraftingFontProvider fontProvider, INavigationService navigation, II18n i18n, quasaBex.App.Shared.Services.IAnalytics analytics): base(analytics)
        {
            _navigation = navigation;
            _fontProvider = fontProvider;
            _i18n = i18n;

            var fontSample = _i18n.GetString2(LanguageKeys.crafting_font_preview_sample_text, "Font Sample");

            // ToArray fixes the item instances, so the IsSelected flags and the reference
            // comparison in SelectedFontItem act on the same objects the view shows.
            FontItemsSource = _fontProvider.GetFonts()
                .Select(x => new CraftingFontItem { Font=x, FontSampleFallback=fontSample })
                .ToArray();
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            DialogIsFinished= true;
        }

        public void OnDialogOpened(Dictionary<string, object> parameters)
        {
            // The dictionary indexer throws KeyNotFoundException when FontItemKey is absent, so
            // callers must always supply it, even as null.
            var fontItem = parameters[FontItemKey];
            // Matches by CraftingFont.Equals; with no match or a null font the first item is
            // taken, and with no fonts at all the selection is null.
            var c = FontItemsSource.Where(x => x.Font?.Equals(fontItem) ?? false).FirstOrDefault() ?? FontItemsSource.FirstOrDefault();
            SelectedFontItem = c;
            NeedsScroll += 1;   
        }

        /// <summary>
        /// The parameter must be a boxed int, since it is unboxed with a direct cast.
        /// </summary>
        public ICommand CloseCmd => new Command(obj => OnDialogClose((int)obj));

        private void OnDialogClose(int obj)
        {
            // 0 closes without a font, 1 closes with the selected font
            if (obj == 0)
            {
                finishedEventManager.HandleEvent(this, new PopupClosedEventArgs(new Dictionary<string, object> { }, false), nameof(RequestClose));
            }
            // With 1 the result can carry a null font when nothing is selected; values other than
            // 0 and 1 raise no event.
            if (obj == 1)
            {
                finishedEventManager.HandleEvent(this, new PopupClosedEventArgs(new Dictionary<string, object> {
                    { FontItemKey, SelectedFontItem?.Font } }, 
                false),
                nameof(RequestClose));
            }
        }

        public CraftingFontItem SelectedFontItem
        {
            get => _selectedFontItem;
            set
            {
                SetProperty(ref _selectedFontItem,value);

                // Compares by reference, so only the instance just assigned is flagged; a null
                // selection clears every flag.
                foreach (var item in FontItemsSource)
                {
                    if (item == this.SelectedFontItem)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        public ICommand FontItemTappedCmd => new Command(fontItem => OnFontItemTapped(fontItem as CraftingFontItem));

        private void OnFontItemTapped(CraftingFontItem fontItem)
        {
            SelectedFontItem = fontItem;
        }

        CraftingFontItem _selectedFontItem;
    }

    /// <summary>
    /// Bindable row for one font; FontSample falls back to the localized sample text when the font
    /// has none or is missing, and Name is empty without a font, which makes AutomationId just
    /// "automation_id_font_".
    /// </summary>
    public class CraftingFontItem : ObservableObject
    {
        public string FontSampleFallback { get; set; }
        public CraftingFont Font { get; set;}
        public string FontSample
        {
            get => Font?.FontSample ?? FontSampleFallback;
        }

        public string Name
        {
            get => Font?.Name ?? "";
        }

        public string AutomationId => "automation_id_font_" + this.Name;
        public bool IsSelected { get => _IsSelected; set => SetProperty(ref _IsSelected, value); }
        private bool _IsSelected;

    }
}
