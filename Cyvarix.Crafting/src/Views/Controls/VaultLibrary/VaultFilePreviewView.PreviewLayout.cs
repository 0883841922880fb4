/*
 * Builds the file preview panel in code as a vertical stack: a close button, details of the
 * binding context's SelectedFile, and an open-in-canvas button. Every binding path is relative to
 * the BindingContext this view inherits, so the fields stay empty until that context exposes
 * SelectedFile. Crafting-only details share one visibility rule through CreateCraftingFileLabel.
 */
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class VaultFilePreviewView : ContentView
{
    private void BuildPreviewLayout()
    {
        var closeButton = new Button();
        // nameof only supplies the property name as a string; the command resolves against
        // whatever BindingContext is present, not that view model type specifically.
        closeButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineVaultPageViewModel.ClosePreviewCommand));

        var openInCanvasButton = new Button();
        openInCanvasButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineVaultPageViewModel.OpenInCanvasCommand));

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, "SelectedFile.Title");

        var previewImage = new Image();
        previewImage.SetBinding(Image.SourceProperty, "SelectedFile.ImageSourceOrURI");

        var typeLabel = new Label();
        typeLabel.SetBinding(Label.TextProperty, "SelectedFile.Type");

        var fileSizeLabel = new Label();
        fileSizeLabel.SetBinding(Label.TextProperty, "SelectedFile.FileSize");

        var heightLabel = CreateCraftingFileLabel("SelectedFile.HeightMm");
        var widthLabel = CreateCraftingFileLabel("SelectedFile.WidthMm");

        var techniquesView = new CollectionView();
        // Hidden with the crafting labels whenever SelectedFile.IsCraftingFile is false.
        techniquesView.SetBinding(VisualElement.IsVisibleProperty, "SelectedFile.IsCraftingFile");
        techniquesView.SetBinding(ItemsView.ItemsSourceProperty, "SelectedFile.Techniques");

        var layersLabel = CreateCraftingFileLabel("SelectedFile.LayersNumber");

        var modifiedDateLabel = new Label();
        modifiedDateLabel.SetBinding(Label.TextProperty, "SelectedFile.ModifiedDate");

        // Assigning Content replaces any earlier content; child order here is the top-to-bottom
        // display order.
        Content = new VerticalStackLayout
        {
            Children =
            {
                closeButton,
                titleLabel,
                previewImage,
                typeLabel,
                fileSizeLabel,
                heightLabel,
                widthLabel,
                techniquesView,
                layersLabel,
                modifiedDateLabel,
                openInCanvasButton
            }
        };
    }

    /// <summary>
    /// Used for height, width and layer count, which show only for crafting files.
    /// </summary>
    private static Label CreateCraftingFileLabel(string textPath)
    {
        var label = new Label();
        label.SetBinding(VisualElement.IsVisibleProperty, "SelectedFile.IsCraftingFile");
        label.SetBinding(Label.TextProperty, textPath);
        return label;
    }
}
