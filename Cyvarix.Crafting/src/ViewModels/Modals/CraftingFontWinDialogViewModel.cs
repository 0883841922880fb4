using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mopups.Interfaces;
using Mopups.PreBaked.CSharp.Interfaces;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using Mopups.Services;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views.Modals;

namespace Cyvarix.Crafting.ViewModels.Modals;

#if WINDOWS
using Microsoft.Extensions.DependencyInjection;

public  class CraftingFontWinDialogViewModel : ViewModelPopupBase
{
    private readonly ICraftingFontProvider _fontProvider;
    private readonly II18n _i18n;
    private readonly quasaBex.App.Shared.Services.INavigationService _navigation;
    public static string FontItemKey => nameof(FontItemKey);

    private IEnumerable<CraftingFontItem> _fontItemsSource;

    private bool _DialogIsFinished;
    public bool DialogIsFinished
    {
        get => _DialogIsFinished;
        set => SetProperty(ref _DialogIsFinished, value);
    }

    private int _NeedScroll;
    public int NeedsScroll
    {
        get => _NeedScroll;
        set => SetProperty(ref _NeedScroll, value);
    }

    public IEnumerable<CraftingFontItem> FontItemsSource
    {
        get => _fontItemsSource;
        private set => SetProperty(ref _fontItemsSource, value);
    }

    public event EventHandler<CommunityToolkit.Maui.Core.PopupClosedEventArgs> RequestClose
    {
        add => finishedEventManager.AddEventHandler(value);
        remove => finishedEventManager.RemoveEventHandler(value);
    }

    private readonly Microsoft.Maui.WeakEventManager finishedEventManager = new();

    public CraftingFontWinDialogViewModel(ICraftingFontProvider fontProvider, quasaBex.App.Shared.Services.INavigationService navigation,
        II18n i18n, IPreBakedMopupService popupService)  : base(popupService)
    {
        _fontProvider = fontProvider;
        _navigation = navigation;
        _i18n = i18n;
        var fontSample = _i18n.GetString2(LanguageKeys.crafting_font_preview_sample_text, "Font Sample");
        FontItemsSource = _fontProvider.GetFonts()
            .Select(x => new CraftingFontItem { Font = x, FontSampleFallback = fontSample }).ToArray();
    }

    #region IDialogViewModel
    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
        DialogIsFinished = true;
    }
    #endregion IDialogViewModel

    public void OnDialogOpened(Dictionary<string, object> parameters)
    {
        var fontItem = parameters[FontItemKey];
        var selFontItem = FontItemsSource.Where(x => x.Font?.Equals(fontItem) ?? false).FirstOrDefault();
        selFontItem ??= FontItemsSource.FirstOrDefault();
        SelectedFontItem = selFontItem;
        NeedsScroll++;
    }

    public ICommand CloseCmd => new Microsoft.Maui.Controls.Command(obj => OnDialogClose((int)obj));
    private void OnDialogClose(int obj)
    {
        if (obj == 0)
        {
            this.SafeCloseModal<CraftingFontDialogWin>(new Dictionary<string, object>());
        }
        if (obj == 1)
        {
            this.SafeCloseModal<CraftingFontDialogWin>(new Dictionary<string, object> { { FontItemKey, SelectedFontItem?.Font } });
        }

    }

    private CraftingFontItem _selectedFontItem;

    public CraftingFontItem SelectedFontItem
    {
        get => _selectedFontItem;
        set
        {
            SetProperty(ref _selectedFontItem, value);
            foreach (var fontItem in FontItemsSource)
            {
                if (ReferenceEquals(fontItem, SelectedFontItem))
                {
                    fontItem.IsSelected = true;
                }
                else
                {
                    fontItem.IsSelected = false;
                }
            }
        }
    }

    public ICommand FontItemTappedCmd => new Microsoft.Maui.Controls.Command(fontItem => OnFontItemTapped(fontItem as CraftingFontItem));
    private void OnFontItemTapped(CraftingFontItem fontItem)
    {
        SelectedFontItem = fontItem;
    }

    public static CraftingFontWinDialogViewModel GenerateVM() => 
        new( Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<ICraftingFontProvider>(),
        Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<quasaBex.App.Shared.Services.INavigationService>(),
            Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<II18n>(), PreBakedMopupService.GetInstance());

    public async Task<Dictionary<string, object>> GeneratePopup( Dictionary<string, object> propertyDictionary)
    {
        return await this.GeneratePopup<CraftingFontDialogWin>(propertyDictionary);
    }

    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<CraftingFontWinDialogViewModel>, new()
    {
        OnDialogOpened(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<CraftingFontWinDialogViewModel, TPopupPage, Dictionary<string, object>>(modalVM: this);
    }
}
#endif
