/*
 * Shows a group of projects and routes taps on them. On a reader machine, a tap opens the project
 * file through the nearest ancestor HomePageViewModel, unless the last category tap was under 400
 * ms ago. Otherwise it goes to project details in compact viewports, or raises ProjectSelected for
 * the host in wider ones. A static handler turns display changes into a messenger message, and
 * each instance answers it by clearing its cached MaxImageHeight.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using quasaBex.App.Shared.Helpers;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.App.Shared.Utility;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public class ProjectSelectedEventArgs : EventArgs
{
    public ProjectSelectedEventArgs(Project selectedItem)
    {
        SelectedItem = selectedItem;
    }
    public Project SelectedItem { get; }
}


public partial class CMProjectGroupView : ContentView
{
    private readonly CMProjectGroupViewModel _CMProjectGroupViewModel;
    double? _MaxImageHeight;

    public event EventHandler<ProjectSelectedEventArgs> ProjectSelected;

    /// <summary>
    /// The static constructor subscribes once to display changes for all instances, however many
    /// views are created.
    /// </summary>
    static CMProjectGroupView()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged += (s, a) =>
        {
            WeakReferenceMessenger.Default.Send(new OrientationChangedMessage());
        };
    }
    
    public CMProjectGroupView(CMProjectGroupViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();

        _CMProjectGroupViewModel = vm;

        // The view is registered as recipient and comes back as sender, so the handler captures no
        // reference to this.
        WeakReferenceMessenger.Default.Register<CMProjectGroupView,OrientationChangedMessage>(this,
            (sender,msg) =>
            {
                sender.BumpMaxImageHeight();
            });
    }

    ~CMProjectGroupView()
    {
        if (WeakReferenceMessenger.Default.IsRegistered<OrientationChangedMessage>(this))
        {
            WeakReferenceMessenger.Default.Unregister<OrientationChangedMessage>(this);
        }
    }

    async void ProjectGroup_Tapped(object sender, TappedEventArgs e)
    {
        if (_CMProjectGroupViewModel.IsProjectReaderMachine)
        {
            var vm = FindHomePageViewModel();
            var learning = e.Parameter as Project;
            if (vm is null || learning is null)
            {
                return;
            }
            // A tap within 400 ms of the category tap time stored on the home view model is
            // dropped; for example, one 250 ms later does nothing.
            if (DateTime.Now - vm.LastTapTime_ProjectCategory < TimeSpan.FromMilliseconds(400))
            {
                return;
            }
            vm.OpenProjectFileCommand.Execute(learning);
        }
        else
        {
            var project = e.Parameter as Project;

            // project is null if the tap parameter is not a Project, and it is passed on
            // unchecked.
            if (quasaBex.App.Shared.Utility.DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                await _CMProjectGroupViewModel.GoToProjectDetails(project);
            }
            else
            {
                var args = new ProjectSelectedEventArgs(project);
                ProjectSelected?.Invoke(this, args);
            }
        }
    }

    void BumpMaxImageHeight()
    {
        _MaxImageHeight = null;
        // Raising the change makes bindings call the getter, which recomputes the height for the
        // new orientation.
        OnPropertyChanged(nameof(MaxImageHeight));
    }

    public double MaxImageHeight
    { 
        get
        {
            // Half the current orientation's height in device-independent units, for example 800
            // gives 400, kept until the next bump.
            _MaxImageHeight ??= DisplayUtility.HeightInCurrentOrientationInDps / 2;
            return _MaxImageHeight.GetValueOrDefault(16);
        } 
    }

    static void Track_Lifetime(object? sender, EventArgs e)
    {
    }

    private HomePageViewModel? FindHomePageViewModel()
    {
        // Walks up the parents from this view and returns the first BindingContext that is a
        // HomePageViewModel, or null once the root is passed.
        Element? parent = this;
        while (parent is not null)
        {
            var page = parent.BindingContext as HomePageViewModel;
            if (page is not null)
            {
                return page;
            }
            parent = parent.Parent;
        }
        return null;
    }

    private class OrientationChangedMessage
    {
    }
}
