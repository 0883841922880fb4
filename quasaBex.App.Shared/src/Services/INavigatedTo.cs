/*
 * Declares an async hook that receives the NavigationType of an arriving navigation.
 */
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface INavigatedTo
    {
        Task OnNavigatedTo(NavigationType navigationType);
    }
}
