using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Services;

namespace quasaBex.Quilting.ViewModels;

/// <summary>
/// The slide between quilting and the crafting app: forward it opens the crafting project of the quilt, back it returns.
/// </summary>
public partial class SendToCraftingAnimationPageViewModel : BaseViewModel, INavigationParameterReceiver
{
	/// <summary>The crafting app reads the cut documents of the quilt under this key.</summary>
	public const string DocumentsParameter = "OriginalCraftingDocument";

	/// <summary>The crafting app's page that takes the pieces of a quilt.</summary>
	public const string CraftingProjectRoute = "CraftingProjectForQuilt";

	private readonly INavigationService _navigationService;

	public SendToCraftingAnimationPageViewModel(INavigationService navigationService) => _navigationService = navigationService;

	[ObservableProperty]
	private bool _isForwardAnimationComplete;

	/// <summary>Parameters handed to the crafting project (the cut documents).</summary>
	public Dictionary<string, object> Parameters { get; set; }

	public Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		if (parameters?.ContainsKey(DocumentsParameter) == true)
			Parameters = parameters;
		return Task.CompletedTask;
	}

	public void PerformNavigation()
	{
		if (IsForwardAnimationComplete)
			_ = _navigationService.GoBackAsync();
		else
			_ = _navigationService.NavigateAsync(CraftingProjectRoute, Parameters);
	}
}
