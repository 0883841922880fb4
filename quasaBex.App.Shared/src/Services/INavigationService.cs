/*
 * Declares page navigation for MAUI pages: forward moves by page name with a parameter dictionary,
 * back and modal moves with or without parameters, removal of the current or previous page, and
 * inspection of both stacks. Parameters travel as Dictionary<string, object>, the same shape
 * INavigationParameterReceiver.OnNavigatedTo takes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Services
{
    public interface INavigationService
    {
        Task NavigateAsync(string pageName, Dictionary<string, Object> parameters);

        Task GoBackAsync();


        void DebugNavigationStack();

        bool IsAtRoot
        {
            get;
        }

        Dictionary<string, Object> GetParameters();

        Task GoBackAsync(Dictionary<string, Object> parameters);

        Task NavigateBackAsync();

        Task NavigateBackAsync(Dictionary<string, Object> parameters);

        Task PopModalAsync();

        Task PopModalAsync(Dictionary<string, Object> parameters);

        Task PushModalAsync(Page page, Dictionary<string, Object> parameters);

        void RemoveCurrentPage();

        string GetCurrentPage();

        void RemovePreviousPage();

        IReadOnlyList<Page> GetNavigationStack();

        /// <summary>
        /// The modal pages, topmost first.
        /// </summary>
        IReadOnlyList<Page> GetModalStack();
        /// <summary>
        /// Takes the same arguments as NavigateAsync; its name marks it as the variant without a
        /// transition animation.
        /// </summary>
        Task NavigateAsyncWithOutAnimation(string pageName, Dictionary<string, object> parameters);
    }
}
