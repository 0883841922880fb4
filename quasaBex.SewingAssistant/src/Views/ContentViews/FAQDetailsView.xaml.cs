/*
 * Shows one FAQ entry in a reusable view whose WebView is sized to fit its content. The selected
 * FAQ, a bottom-sheet flag and a tap command are two-way bindable properties with no change
 * callbacks, so they only pass values to and from bindings. FAQDetailsPage.WebViewHelper does the
 * resizing, once on Loaded and again on each UpdateWebViewHeight call.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Utility;
using System;
using System.Windows.Input;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class FAQDetailsView : ContentView
{
    public static readonly BindableProperty SelectedFAQProperty =
        BindableProperty.Create(
            nameof(SelectedFAQ),
            typeof(Models.FAQ),
            typeof(FAQDetailsView),
            defaultValue: null,
            BindingMode.TwoWay,
            propertyChanged: null);

    public Models.FAQ SelectedFAQ
    {
        get => (Models.FAQ)GetValue(SelectedFAQProperty);
        set => SetValue(SelectedFAQProperty, value);
    }

    public static readonly BindableProperty IsBottomSheetProperty =
        BindableProperty.Create(
            nameof(IsBottomSheet),
            typeof(bool),
            typeof(FAQDetailsView),
            defaultValue: false,
            BindingMode.TwoWay,
            propertyChanged: null);

    public bool IsBottomSheet
    {
        get => (bool)GetValue(IsBottomSheetProperty);
        set => SetValue(IsBottomSheetProperty, value);
    }

    public static readonly BindableProperty TapCommandProperty =
        BindableProperty.Create(
            nameof(TapCommand),
            typeof(ICommand),
            typeof(FAQDetailsView),
            defaultValue: null,
            BindingMode.TwoWay,
            propertyChanged: null);

    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set => SetValue(TapCommandProperty, value);
    }

    public FAQDetailsView()
    {
        // Must run before webView is used, since it builds the XAML controls.
        InitializeComponent();
    }

    /// <summary>
    /// Re-runs the Loaded resize on demand; as async void, callers cannot await it.
    /// </summary>
    public async void UpdateWebViewHeight()
    {
        await FAQDetailsPage.WebViewHelper.UpdateHeightDynamically(webView);
    }

    private async void webView_Loaded(object sender, EventArgs e)
    {
        // Passes the raising sender as an object, not the webView field.
        await FAQDetailsPage.WebViewHelper.UpdateHeightDynamically(sender);
        var viewport = DisplayUtility.ViewportSize;
    }
}
