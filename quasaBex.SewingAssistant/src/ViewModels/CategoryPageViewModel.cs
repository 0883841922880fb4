using quasaBex.App.Shared.Services;

namespace quasaBex.SewingAssistant.ViewModels;

/// <summary>
/// Binding context of CategoryPage.
/// </summary>
public partial class CategoryPageViewModel : ViewModelBase
{
    /// <summary>
    /// Adds no state. Analytics and navigation go to the base.
    /// </summary>
    public CategoryPageViewModel(IAnalytics analytics, INavigationService navigationService) : base(analytics, navigationService)
    {
    }
}
