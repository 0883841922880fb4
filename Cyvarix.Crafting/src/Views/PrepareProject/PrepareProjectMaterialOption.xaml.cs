/*
 * Page that lists crafting material options from a PrepareProjectViewModel and passes tapped
 * materials back to it. Setting BindingContext in the constructor runs OnBindingContextChanged,
 * which stores the view model and calls SetMaterialOption. OnAppearing then uses that stored
 * field.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Views.Controls;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class PrepareProjectMaterialOption : ContentPage
{
    /// <summary>
    /// Set only in OnBindingContextChanged; OnAppearing dereferences it, so the context must be a
    /// PrepareProjectViewModel before the page appears.
    /// </summary>
    private PrepareProjectViewModel viewModel;

    private PrepareProjectViewModel _viewModel => BindingContext as PrepareProjectViewModel;
    public PrepareProjectMaterialOption(PrepareProjectViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        viewModel = BindingContext as PrepareProjectViewModel;
        _viewModel.SetMaterialOption();
    }

    [Obsolete]
    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.Initialize();

        // The scroll to the bookmarked item is queued on the main thread and skipped when no
        // bookmark is set.
        Device.InvokeOnMainThreadAsync(() =>
        {
            if (_viewModel?.Bookmark == null) return;
            CraftingMaterialList.ScrollTo(_viewModel.Bookmark, ScrollToPosition.MakeVisible, true);
        });
    }

    private void MaterialTypeItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var listView = (ListView)sender;
        if (listView.SelectedItem == null) return;
        // Clearing the selection lets the same row be tapped again; the handler then fires again
        // with null, which the check above ignores.
        listView.SelectedItem = null;

        var e_item = (CraftingMaterialItem)e.SelectedItem;
        _viewModel?.OnMaterialTypeItemCommand(e_item);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // On platforms other than WinUI and Android, the help overlay is resized to the main grid
        // on every layout pass.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
        }
    }
}
