using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.ViewModels;
using quasaBex.ProjectReader.Models;
using quasaBex.ProjectReader.ViewModels;
using Microsoft.Maui.Handlers;
using DeviceDisplay = Microsoft.Maui.Devices.DeviceDisplay;
using DisplayOrientation = Microsoft.Maui.Devices.DisplayOrientation;
using WebView = Microsoft.Maui.Controls.WebView;
using WebViewHandler = Microsoft.Maui.Handlers.WebViewHandler;

namespace quasaBex.ProjectReader.Views;

public partial class ProjectReaderPage : ContentPage
{
    private List<Grid> indicatorGrids;
    public double _labelMinWidthRequest = 0;

    class OrientationChangedMessage {}

    /// <summary>
    /// Runs once per type, so only one handler is ever attached to the display event, however many
    /// pages exist; each live page receives it through the messenger.
    /// </summary>
    static ProjectReaderPage()
    {
        // the ImageHeight needs to be updated when the display orientation changes
        // register for display's changed event
        DeviceDisplay.Current.MainDisplayInfoChanged += (_, _) =>
        { WeakReferenceMessenger.Default.Send(new OrientationChangedMessage()); };
    }

	public ProjectReaderPage(ProjectReaderViewModel learnCarouselViewModel)
	{
		InitializeComponent();
        BindingContext = learnCarouselViewModel;

        EngageCustomWebViewHandler();

        // react to change
        WeakReferenceMessenger.Default.Register<ProjectReaderPage, OrientationChangedMessage>(
            this, (sender, msg) =>
            { sender.OnPropertyChanged(nameof(ImageHeight)); });
    }

    /// <summary>
    /// The weak messenger does not keep the page alive, so this finalizer can run; it removes the
    /// page's registration.
    /// </summary>
    ~ProjectReaderPage()
    {
        if (WeakReferenceMessenger.Default.IsRegistered<OrientationChangedMessage>(this))
        {
            WeakReferenceMessenger.Default.Unregister<OrientationChangedMessage>(this);
        }
    }

    /// <summary>
    /// Half the display height in the current orientation, for example 800 dps tall gives 400, so
    /// it must be re-read after rotation.
    /// </summary>
    public double ImageHeight => DisplayUtility.HeightInCurrentOrientationInDps * 0.5;

    private void ContentPage_Unloaded(object sender, EventArgs e)
    {
    }

    internal static void EngageCustomWebViewHandler()
    {
        WebViewHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
        });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    void SetIndicatorStates()
    {
        // The grids are looked up again while their number differs from the item count, since the
        // indicator's visual tree may not be built on the first call or the items may have changed.
        if (indicatorGrids == null || indicatorGrids.Count != indicatorView.Count)
            indicatorGrids = indicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();

        if (indicatorGrids.Count > 0)
        {
            // Carousel position is used directly as a grid index, so it must be below the number
            // of grids found.
            var activeIndicatorGridIndex = carouselView.Position;

            // Mark the current Indicator as Current
            if (activeIndicatorGridIndex < indicatorGrids.Count)
                VisualStateManager.GoToState(indicatorGrids[activeIndicatorGridIndex], "Current");

            // Mark all Indicators prior to the Current as Visited
            for (var i = 0; i < Math.Min(activeIndicatorGridIndex, indicatorGrids.Count); i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            // Mark all Indicators after the Current as Unvisited
            for (var i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > activeIndicatorGridIndex; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    private void indicatorView_Loaded(object sender, EventArgs e)
    {
        // CarouselView's Position needs to be in index 0, 
        // we need to re-set its state after CarouselView is loaded.
        // If first item is not row 0, PositionChanged event is triggered twice
        if (carouselView.Position == 0) SetIndicatorStates();
    }

    /// <summary>
    /// Finds the owning page by walking up the parent chain from the sender rather than relying on
    /// Parent alone.
    /// </summary>
    static void carouselView_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        // Get the current instance of ProjectReaderPage
        // PositionChanged event might occur before/after the page is on Appearing / Disappearing states,
        // as result (Parent as ProjectReaderPage)?.SetIndicatorStates(); call is not always reliable.

        for (var vt = sender as Element; vt != null; vt = vt.Parent)
            if (vt is ProjectReaderPage learnPage)
            {
                learnPage.SetIndicatorStates();
                break;
            }
    }

    private void IndicatorLabel_SizeChanged(object sender, EventArgs e)
    {
        if (sender is Label indicatorLabel && indicatorLabel.Width > 0)
        {
            var width = indicatorLabel.Width;

            // the max width of all buttons, it will be used as minimum width
            // for all others, this way all will have same width regardless of text length
            if (width > _labelMinWidthRequest)
            {
                // The stored width only grows: labels measuring 40, 60 and 50 leave it at 60.
                _labelMinWidthRequest = width;
                indicatorLabel.MinimumWidthRequest = _labelMinWidthRequest;
            }
        }
    }
}
