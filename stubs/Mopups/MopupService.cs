// Stand-in for Mopups' popup navigation: a real popup stack above the app's window.
using Mopups.Pages;

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        /// <summary>Raised after a page has left the stack, however it was closed.</summary>
        event EventHandler<PopupPage> Popped;
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Mopups.Services
{
    using Mopups.Interfaces;

    public class MopupService : IPopupNavigation
    {
        static readonly Lazy<MopupService> _instance = new(() => new MopupService());
        public static IPopupNavigation Instance => _instance.Value;

        readonly List<PopupPage> _stack = new();
        readonly HashSet<PopupPage> _parented = new();
        readonly object _gate = new();

        public IReadOnlyList<PopupPage> PopupStack { get { lock (_gate) return _stack.ToList(); } }

        public event EventHandler<PopupPage> Popped;

        /// <summary>
        /// animate is ignored here and on removal; Mopups plays the page's appearing or
        /// disappearing animation when animate and IsAnimationEnabled are both true.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            ArgumentNullException.ThrowIfNull(page);
            lock (_gate)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
            }
            // The popup is shown over the window's page, which becomes its parent as on the platforms.
            if (page.Parent == null)
            {
                page.Parent = Application.Current?.Windows.FirstOrDefault()?.Page ?? (Element)Application.Current;
                lock (_gate) _parented.Add(page);
            }
            ((IPageController)page).SendAppearing();
        }

        public async Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_gate) top = _stack.LastOrDefault();
            if (top == null)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            await RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            ArgumentNullException.ThrowIfNull(page);
            lock (_gate)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            ((IPageController)page).SendDisappearing();
            lock (_gate)
                if (_parented.Remove(page))
                    page.Parent = null;
            Popped?.Invoke(this, page);
        }
    }
}

namespace Mopups.Services
{
    public static class NavigationExtension
    {
        /// <summary>Takes the popup page off the popup stack.</summary>
        public static Task RemovePopupPageAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            MopupService.Instance.RemovePageAsync(page, animate);
    }
}

namespace Mopups.Hosting
{
    using Mopups.Interfaces;
    using Mopups.Services;

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IPopupNavigation>(MopupService.Instance);
            return builder;
        }
    }
}
