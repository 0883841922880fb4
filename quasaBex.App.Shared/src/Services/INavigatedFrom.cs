/*
 * Declares an async hook that receives the NavigationType of a navigation away.
 */
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface INavigatedFrom
    {
        Task OnNavigatedFrom(NavigationType navigationType);
    }
}
