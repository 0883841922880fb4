/*
 * Asks the platform to show an app review request.
 */
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IReviewService
{
    Task RequestReviewAsync();
}
