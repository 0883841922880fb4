/*
 * Code-behind that binds the injected view model, asks it to trigger its language preference event
 * whenever the page appears, and adds bottom space to the language list after an item is tapped.
 */
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views;

public partial class LanguagePreferencePage : ContentPage
{
	LanguagePreferenceViewModel _viewModel;

	public LanguagePreferencePage(LanguagePreferenceViewModel languagePreferenceViewModel)
	{
		InitializeComponent();
		this.BindingContext = languagePreferenceViewModel;
		_viewModel = languagePreferenceViewModel;
	}

    private void languageItem_Tapped(object sender, TappedEventArgs e)
    {
		// Nothing on this page resets this 70-unit bottom margin, so it stays after the first tap.
		languageCollection.Margin = new Thickness(0, 0, 0, 70);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, including returns to this page, not only the first.
        _viewModel.TriggerLanguagePreferenceViewEvent();
    }
}
