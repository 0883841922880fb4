/*
 * Shows a page bound to the given view model, which it initializes at construction; the view
 * model's scroll events scroll a color-block list to one block, and unloading disposes the current
 * binding context.
 */
using quasaBex.Monitor.ViewModels;
using System;
using static quasaBex.Monitor.ViewModels.MonitorPageViewModel;

namespace quasaBex.Monitor.Views;

public partial class MonitorPage : ContentPage
{
	private MonitorPageViewModel ViewModel => (MonitorPageViewModel)BindingContext;

    public MonitorPage(MonitorPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;

        // Disposes whatever the binding context is at unload time, if it is disposable.
        Unloaded += (sender, e) => (((ContentPage)sender).BindingContext as IDisposable)?.Dispose();

        ViewModel.Initialize();
        if (ViewModel != null) ViewModel.ScrollToEventEvent += OnScrollToEvent;
    }
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
    }

    private void OnScrollToEvent(object sender, ScrollToEventParameters args)
    {
        var children = ColorBlocks.Children;
        // args.index indexes ColorBlocks.Children, so an out-of-range index throws; the block is
        // brought to the top with animation.
        ColorBlockScroll.ScrollToAsync((Element)children[args.index], ScrollToPosition.Start, true);
    }
}
