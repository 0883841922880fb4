/*
 * Shows the language preference screen, using the injected view model as binding context and
 * keeping it in a field so the page can notify it on each appearance.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Maui.Core;

namespace Cyvarix.Crafting.Views;

public partial class LanguagePreferencePage : ContentPage
{
	LanguagePreferenceViewModel _viewModel;
	
	public LanguagePreferencePage(LanguagePreferenceViewModel languagePreferenceViewModel)
	{
		InitializeComponent();
		this.BindingContext = languagePreferenceViewModel;
		this._viewModel = languagePreferenceViewModel;
	}

    private void languageItem_Tapped(object sender, TappedEventArgs e)
    {
        // Each tap sets the same 70-unit bottom margin on the list.
        this.languageCollection.Margin = new Thickness(0, 0, 0, 70);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not just the first.
        this._viewModel.TriggerLanguagePreferenceViewEvent();
    }
}
