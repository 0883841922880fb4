/*
 * Shows the crafting material choices of the PrepareProjectViewModel passed in. Setting the
 * binding context calls SetMaterialOption, and each appearance calls Initialize and then scrolls
 * the list to any Bookmark. Tapped items are passed on to the view model.
 */
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.PrepareProject;

public partial class PrepareProjectMaterialOption : ContentPage
{
    /// <summary>
    /// Cached when the binding context changes; the property below reads the context again on every
    /// use.
    /// </summary>
    private PrepareProjectViewModel viewModel;
    PrepareProjectViewModel _viewModel => this.BindingContext as PrepareProjectViewModel;

    public PrepareProjectMaterialOption(PrepareProjectViewModel vm)
    {
        InitializeComponent();
        this.BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        viewModel = this.BindingContext as PrepareProjectViewModel;
        // Runs during the constructor, because assigning BindingContext raises this override.
        _viewModel.SetMaterialOption();
    }

    [Obsolete]
    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.Initialize();
        // The returned task is not awaited, so OnAppearing returns without waiting for the scroll.
        Device.InvokeOnMainThreadAsync(() =>
        {
            if (_viewModel?.Bookmark == null)
                return;
            this.CraftingMaterialList.ScrollTo(_viewModel.Bookmark, ScrollToPosition.MakeVisible, true);
        });
    }

    private void MaterialTypeItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        ListView listView = (ListView)sender;
        if (listView.SelectedItem == null)
            return;
        // Clearing the selection raises this handler again with a null item, which the check above
        // ignores. It also lets the same item be tapped twice.
        listView.SelectedItem = null;
        // Reads the item from the event arguments, since the list's own selection is already
        // cleared.
        CraftingMaterialItem materialType = (CraftingMaterialItem)e.SelectedItem;
        _viewModel?.OnMaterialTypeItemCommand(materialType);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // On the remaining platforms the help overlay is resized to the grid's allocated size on
        // every layout pass.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
        }
    }
}
