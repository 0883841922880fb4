using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.Common.Helpers.ImageInjection;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class PartsView : ContentView
{
    /// <summary>
    /// Defaults to zero thickness, so part details get no spacing unless set.
    /// </summary>
    public static readonly BindableProperty PartDetailPaddingProperty =
        BindableProperty.Create(nameof(PartDetailPadding), typeof(Thickness), typeof(PartsView),
            defaultValue: new Thickness(0));

    public Thickness PartDetailPadding
    {
        get => (Thickness)GetValue(PartDetailPaddingProperty);
        set => SetValue(PartDetailPaddingProperty, value);
    }

    /// <summary>
    /// Write-only: the view model goes straight to partsTabView and cannot be read back here.
    /// </summary>
    public PartsViewModel PartsViewModel { set => partsTabView.PartsViewModel = value; }
}
