/*
 * Builds the vault file list in code: a header that switches between a category path label and a
 * search bar, a search results label, a scrolling file list, a "more files" spinner and a
 * full-size preview overlay. Each element's visibility, text, items or command is bound by
 * property name to CraftingMachineVaultPageViewModel, resolved against the inherited binding
 * context, so the view keeps no state of its own. The IsSearchVisible flag decides which header
 * elements appear.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels.Vault_Library;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    private View BuildVaultFilesLayout()
    {
        var categoryLabel = new Label();
        // The inverted converter hides the category label while search is visible, so it never
        // shows at the same time as the search bar that shares its cell.
        categoryLabel.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsSearchVisible), converter: new InvertedBoolConverter());
        categoryLabel.SetBinding(Label.TextProperty, nameof(CraftingMachineVaultPageViewModel.CategoryPath));

        var showSearchButton = new ImageButton();
        showSearchButton.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsSearchVisible), converter: new InvertedBoolConverter());
        showSearchButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineVaultPageViewModel.ShowSearchCommand));

        var searchEntry = new Entry();
        // TwoWay pushes typed text into SearchText. The behavior added below also runs
        // TextChangedCommand on every TextChanged event.
        searchEntry.SetBinding(Entry.TextProperty, nameof(CraftingMachineVaultPageViewModel.SearchText), BindingMode.TwoWay);
        var textChangedBehavior = new EventToCommandBehavior { EventName = nameof(Entry.TextChanged) };
        textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(CraftingMachineVaultPageViewModel.TextChangedCommand));
        searchEntry.Behaviors.Add(textChangedBehavior);

        var hideSearchButton = new ImageButton();
        hideSearchButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineVaultPageViewModel.HideSearchCommand));

        var searchBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        searchBar.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsSearchVisible));
        searchBar.Add(searchEntry, 0);
        searchBar.Add(hideSearchButton, 1);

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        header.Add(categoryLabel, 0);
        header.Add(showSearchButton, 1);
        // The search bar goes into column 0, as the label did, and is then spanned over both
        // columns, so it covers the label and the show-search button. Only the visibility bindings
        // decide which of them is seen.
        header.Add(searchBar, 0);
        Grid.SetColumnSpan(searchBar, 2);

        var searchResultsLabel = new Label();
        searchResultsLabel.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsSearchVisible));
        searchResultsLabel.SetBinding(Label.TextProperty, nameof(CraftingMachineVaultPageViewModel.SearchTextResults));

        // CreateFileCardTemplate supplies the view built for each file item.
        var filesView = new CollectionView { ItemTemplate = CreateFileCardTemplate() };
        filesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(CraftingMachineVaultPageViewModel.VaultFiles));

        var downloadSpinner = new ActivityIndicator();
        downloadSpinner.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsShowingDownloadMoreFilesSpinner));
        downloadSpinner.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CraftingMachineVaultPageViewModel.IsShowingDownloadMoreFilesSpinner));

        var downloadSpinnerContainer = new Grid { downloadSpinner };
        // Binding the container as well as the spinner lets the Auto-height last row take no space
        // while no more files are loading.
        downloadSpinnerContainer.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsShowingDownloadMoreFilesSpinner));

        var previewContainer = new ContentView { Content = new VaultFilePreviewView() };
        previewContainer.SetBinding(IsVisibleProperty, nameof(CraftingMachineVaultPageViewModel.IsPreviewVisible));

        var layout = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        layout.Add(header, 0, 0);
        layout.Add(searchResultsLabel, 0, 1);
        layout.Add(filesView, 0, 2);
        layout.Add(downloadSpinnerContainer, 0, 3);
        // The preview is added last, in row 0, and spans all four rows. As the final child it
        // draws over the header, list and spinner whenever IsPreviewVisible is true.
        layout.Add(previewContainer, 0, 0);
        Grid.SetRowSpan(previewContainer, 4);

        return layout;
    }
}
