/*
 * A bottom sheet, built from its XAML markup, that dismisses itself when its button is clicked.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using The49.Maui.BottomSheet;
namespace quasaBex.SewingAssistant.Views.ContentViews;
public partial class BetaInfoBottomSheet : BottomSheet
{
    public BetaInfoBottomSheet()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Declared async void because event handlers return void, so an exception from the dismissal
    /// reaches no caller.
    /// </summary>
    private async void Button_Clicked(object sender, EventArgs e)
    {
        await DismissAsync(true);
    }
}
