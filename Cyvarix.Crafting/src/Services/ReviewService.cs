using System.Threading.Tasks;
using Plugin.Maui.AppRating;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Asks the app store for its rating dialog.
/// </summary>
public class ReviewService : IReviewService
{
    readonly IAppRating _appRating;

    public ReviewService(IAppRating appRating)
    {
        _appRating = appRating;
    }

    public Task RequestReviewAsync() => _appRating.PerformInAppRateAsync();
}
