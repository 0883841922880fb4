/*
 * Declares an async hook that receives the parameter dictionary passed along with a navigation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface INavigationParameterReceiver
    {
        Task OnNavigatedTo(Dictionary<string, Object> parameters);
    }
}
