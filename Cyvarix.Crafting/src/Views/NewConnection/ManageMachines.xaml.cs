using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Services;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class ManageMachines : INavigationParameterReceiver, INavigatedFrom
{
    #region private variables
    // ManageMachines.xaml.cs
    private ManageMachinesViewModel _viewModel;
    private const string UpdateIconStatusKey = "IsUpdateAvailable";
    private bool _isTaskRunning = false;

    /// <summary>
    /// The constructor sets BindingContext, and OnBindingContextChanged then fills _viewModel.
    /// Messages must be registered before the stored icon state is applied; a later show or hide
    /// message wins.
    /// </summary>
    public ManageMachines(ManageMachinesViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;

        var showStatusIcon = Preferences.Get(UpdateIconStatusKey, false);
        WeakReferenceMessenger.Default.Register<string>(this, OnMessageReceived);
        UpdateIconVisibilityFromPreferences();
        StartCheckingForUpdates();
    }

    private void StartCheckingForUpdates()
    {
    }

    // Asks for the machine selection to be refreshed
    private void CheckForUpdates()
    {
        WeakReferenceMessenger.Default.Send("RefreshMachineSelection");
    }

    /// <summary>
    /// Matching is case-insensitive, so "ShowUpdateIcon" and "showupdateicon" act the same. Other
    /// strings, including "RefreshMachineSelection", fall through and are ignored.
    /// </summary>
    private void OnMessageReceived(object? recipient, string message)
    {
        // Handle update icon messages
        switch (message.ToLowerInvariant())
        {
            case "showupdateicon":
                SetUpdateIconVisibility(true);
                break;
            case "hideupdateicon": 
                SetUpdateIconVisibility(false);
                break;
        }
    } 

    private void StopUpdateCheck()
    {
        _isTaskRunning = false;
    }
    #endregion

    #region private methods
 

    /// <summary>
    /// A missing IsUpdateAvailable preference reads as false, so the marker starts hidden.
    /// </summary>
    private void UpdateIconVisibilityFromPreferences()
    {
        var isUpdateAvailable = Preferences.Get(UpdateIconStatusKey, false);
        SetUpdateIconVisibility(isUpdateAvailable);
    }

    private void SetUpdateIconVisibility(bool isVisible)
    {
        FirmwareUpdateIndicator.IsVisible = isVisible;
    }
    // Method to handle the binding context change event
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Initialize the view model with the new binding context
        _viewModel = BindingContext as ManageMachinesViewModel;
    }
    // Method to handle the appearing event
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Disable the top menu
        WeakReferenceMessenger.Default.Send<string>("disableTopMenu");

        // Initialize the view model asynchronously
        _viewModel.InitializeAsync();

        // Perform the scroll to the added machine
        PerformScrollToAddedMachine();
    }

    // Method to handle the disappearing event
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Clearing _isTaskRunning only resets the flag; the top menu is re-enabled here to match
        // the disable in OnAppearing.
        StopUpdateCheck();
        // Enable the top menu
        WeakReferenceMessenger.Default.Send<string>("enableTopMenu");
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        //Handle it here if not running on Windows or Android and adjust the mainFrame to 100%
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView!.HeightRequest = mainFrame!.Height;
            helpView!.WidthRequest = mainFrame!.Width;
            helpView!.IsVisible = true;
        }
    }

    // Method to handle the navigation event from this view
    public async Task OnNavigatedFrom(NavigationType navigationType)
    {
        if (_viewModel != null)
        {
            // ToList takes a snapshot so the loop does not enumerate Machines directly while
            // setting flags. Leaving the page clears every selection, so the next visit starts
            // with none selected.
            _viewModel.Machines.ToList().ForEach(m => m.IsSelected = false);
        }
    }

    // Method to handle the navigation event to this view
    public async Task OnNavigatedTo(Dictionary<string, object>? parameters)
    { 
        PerformScrollToAddedMachine();

    }

    private void PerformScrollToAddedMachine()
    {
        // The view model is read again from BindingContext because OnNavigatedTo may run before
        // OnAppearing. Nothing is fetched while it is null.
        _viewModel = BindingContext as ManageMachinesViewModel;

        if (_viewModel != null)
        {
            _viewModel.GetAvailableMachines();

        }

    }

    #endregion


}
