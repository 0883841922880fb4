// Stand-in for Mopups.PreBaked: view-model driven popups that return a result when closed.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.Services;

namespace Mopups.PreBaked.Interfaces
{
    /// <summary>A popup page that carries its view model.</summary>
    public interface IGenericViewModel<TViewModel>
    {
        TViewModel GetViewModel();
        void SetViewModel(TViewModel viewModel);
    }

    public interface IPreBakedMopupService
    {
        Task<TReturnable> PushAsync<TViewModel, TPopupPage, TReturnable>(TViewModel modalVM)
            where TViewModel : AbstractClasses.PopupViewModel<TReturnable>
            where TPopupPage : PopupPage, IGenericViewModel<TViewModel>, new();
    }
}

namespace Mopups.PreBaked.Services
{
    public class PreBakedMopupService : IPreBakedMopupService
    {
        static readonly Lazy<PreBakedMopupService> _instance = new(() => new PreBakedMopupService());
        public static PreBakedMopupService GetInstance() => _instance.Value;

        /// <summary>Shows a new TPopupPage bound to modalVM; completes with what the view model closes it with.</summary>
        public async Task<TReturnable> PushAsync<TViewModel, TPopupPage, TReturnable>(TViewModel modalVM)
            where TViewModel : AbstractClasses.PopupViewModel<TReturnable>
            where TPopupPage : PopupPage, IGenericViewModel<TViewModel>, new()
        {
            var page = new TPopupPage();
            page.SetViewModel(modalVM);
            var done = modalVM.BeginShow(page);
            EventHandler<PopupPage> popped = (_, p) => { if (p == page) modalVM.Complete(page, default); };
            MopupService.Instance.Popped += popped;
            try
            {
                await MopupService.Instance.PushAsync(page);
                return await done;
            }
            finally
            {
                MopupService.Instance.Popped -= popped;
            }
        }
    }
}

namespace Mopups.PreBaked.AbstractClasses
{
    public abstract class PopupViewModel<TReturnable> : INotifyPropertyChanged
    {
        readonly Dictionary<PopupPage, TaskCompletionSource<TReturnable>> _shown = new();

        protected PopupViewModel(IPreBakedMopupService popupService) => PopupService = popupService;

        protected IPreBakedMopupService PopupService { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetValue<T>(ref T backingField, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingField, value))
                return false;
            backingField = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>Copies each entry onto the writable public property of that name.</summary>
        protected void InitialiseOptionalProperties(Dictionary<string, object> optionalProperties)
        {
            if (optionalProperties == null)
                return;
            foreach (var (name, value) in optionalProperties)
            {
                var property = GetType().GetProperty(name);
                if (property?.CanWrite == true)
                    property.SetValue(this, value);
            }
        }

        /// <summary>Closes the shown popup of type TPopupPage bound to this view model and hands
        /// returnableValue to whoever pushed it.</summary>
        public async void SafeCloseModal<TPopupPage>(TReturnable returnableValue = default)
        {
            var page = MopupService.Instance.PopupStack.LastOrDefault(p => p is TPopupPage && (IsShowing(p) || p.BindingContext == this));
            if (page == null)
                return;
            Complete(page, returnableValue);
            await MopupService.Instance.RemovePageAsync(page);
        }

        bool IsShowing(PopupPage page) { lock (_shown) return _shown.ContainsKey(page); }

        internal Task<TReturnable> BeginShow(PopupPage page)
        {
            var tcs = new TaskCompletionSource<TReturnable>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_shown) _shown[page] = tcs;
            return tcs.Task;
        }

        internal void Complete(PopupPage page, TReturnable value)
        {
            TaskCompletionSource<TReturnable> tcs;
            lock (_shown)
                if (!_shown.Remove(page, out tcs))
                    return;
            tcs.TrySetResult(value);
        }
    }
}
