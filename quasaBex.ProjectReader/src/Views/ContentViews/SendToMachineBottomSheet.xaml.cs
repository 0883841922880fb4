using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Models;
using The49.Maui.BottomSheet;

namespace quasaBex.ProjectReader.Views.ContentViews;

/// <summary>
/// Lists the user's online machines of the project's machine type; picking one raises ItemSelected,
/// pulling the list down raises RefreshMachines.
/// </summary>
public partial class SendToMachineBottomSheet : BottomSheet
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<SendMachine>), typeof(SendToMachineBottomSheet));

    /// <summary>
    /// Defaults to true. Nothing in this class sets it, so the sheet's owner must.
    /// </summary>
    public static readonly BindableProperty FoundMachinesProperty =
        BindableProperty.Create(nameof(FoundMachines), typeof(bool), typeof(SendToMachineBottomSheet), true);

    public static readonly BindableProperty IsRefreshingProperty =
        BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SendToMachineBottomSheet), false);

    readonly INavigationService _navigationService;

    public event EventHandler<SelectionChangedEventArgs> ItemSelected;
    public event EventHandler RefreshMachines;

    public IEnumerable<SendMachine> ItemsSource
    {
        get => (IEnumerable<SendMachine>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public bool FoundMachines
    {
        get => (bool)GetValue(FoundMachinesProperty);
        set => SetValue(FoundMachinesProperty, value);
    }

    public bool IsRefreshing
    {
        get => (bool)GetValue(IsRefreshingProperty);
        set => SetValue(IsRefreshingProperty, value);
    }

    public SendToMachineBottomSheet(INavigationService navigationService)
    {
        _navigationService = navigationService;
        InitializeComponent();
        BindingContext = this;
        // A deselection, which leaves CurrentSelection empty, raises nothing. Selecting the
        // already-selected machine again raises no change either.
        collection.SelectionChanged += (s, e) =>
        {
            if (e.CurrentSelection.FirstOrDefault() is SendMachine)
                ItemSelected?.Invoke(this, e);
        };
        // Pull-to-refresh only raises RefreshMachines. Reloading the list is left to its
        // subscribers.
        refreshView.Refreshing += (s, e) => RefreshMachines?.Invoke(this, EventArgs.Empty);
    }
}
