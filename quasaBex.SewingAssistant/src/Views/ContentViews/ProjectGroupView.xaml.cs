using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Models;
using CommunityToolkit.Mvvm.Messaging;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class ProjectGroupView : ContentView
{
    private double? _MaxImageHeight;

    /// <summary>
    /// One handler serves all instances. Sending through the weak messenger keeps this static
    /// display event from holding views alive.
    /// </summary>
    static ProjectGroupView()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged += (sender, args) =>
        {
            WeakReferenceMessenger.Default.Send(new OrientationChangedMessage());
        };
    }

    public ProjectGroupView(ProjectGroupViewModel vm )
    {
        this.BindingContext = vm;
        InitializeComponent();
        // The handler uses the sender argument rather than this, so the registration does not
        // capture the view.
        WeakReferenceMessenger.Default.Register<ProjectGroupView, OrientationChangedMessage>(this, (sender, msg) =>
        {
            sender.BumpMaxImageHeight();
        });
    }

    ~ProjectGroupView()
    {
        if (WeakReferenceMessenger.Default.IsRegistered<OrientationChangedMessage>(this))
            WeakReferenceMessenger.Default.Unregister<OrientationChangedMessage>(this);
    }



    void ProjectGroup_Tapped(object sender, TappedEventArgs e)
    {
        static TimeSpan TooSoon() => TimeSpan.FromMilliseconds(400);
        var vm = FindHomePageViewModel();
        if (vm != null && e.Parameter is Project p)
        {
            // Taps within 400 ms of the home view model's last recorded tap are dropped.
            if (DateTime.Now - vm.LastTapTime_ProjectCategory < TooSoon())
                return;
            vm.OpenProjectFileCommand.Execute(p);
        }
    }

    private void BumpMaxImageHeight()
    {
        // Clearing the cache makes the next read recompute for the new orientation; for example,
        // 800 dp tall gives 400.
        _MaxImageHeight = null;
        OnPropertyChanged(nameof(MaxImageHeight));
    }

    public double MaxImageHeight
    {
        get
        {
            // Natively, MAUI images do not capmpen their height. EXCEPT-ing those contained inside CollectionViews!!!
            // For simplicity we will set images to only displayed at most 50% of their oritation position on the display
            _MaxImageHeight ??= DisplayUtility.HeightInCurrentOrientationInDps * 0.5;
            return _MaxImageHeight.GetValueOrDefault(16);
        }
    }

    HomePageViewModel? FindHomePageViewModel()
    {
        // Walks from this view to the root. The nearest HomePageViewModel wins, or null if there
        // is none.
        for (Element el = this; el is not null; el = el.Parent)
        {
            // because we cannot search upward for a Type in a visual tree...  this is annoying and unclear why simple
            // XAML cannot pass type as a binding parameter...
            if (el.BindingContext is HomePageViewModel vm) 
                return vm;
        }
        return null;
    }

    private class OrientationChangedMessage
    {
    }
}
