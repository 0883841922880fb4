using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;

namespace quasaBex.ProjectReader.ViewModels;

/// <summary>
/// Modal image viewer: the image comes as the "Image" navigation parameter; a tap closes the page.
/// </summary>
public partial class ImagePopupViewModel : ViewModelBase, INavigationParameterReceiver
{
	[ObservableProperty]
	object _image;

	public ImagePopupViewModel(IAnalytics analytics, INavigationService navigationService) : base(analytics, navigationService)
	{
	}

	public Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		if (parameters.TryGetValue<object>("Image", out var image))
			Image = image;
		return Task.CompletedTask;
	}

	[RelayCommand]
	Task GoBack() => Navigation.PopModalAsync();
}
