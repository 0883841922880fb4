/*
 * Builds a data template that shows each item's Icon value as a label in an icon font, found by
 * searching resources from this view up through its parents and then the application.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels.VaultLibrary;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFilePreviewView : ContentView
{

    private DataTemplate CreateOperationsIconTemplate()
    {
        return new DataTemplate(() =>
        {
            var label = new Label();
            // The lookup runs each time the template creates a label, and the cast gives null if
            // the key is missing or the value is not a string.
            label.FontFamily = FindResource("FontIcons") as string;
            label.SetBinding(Label.TextProperty, new Binding(nameof(CraftingTechniques.Icon)));
            label.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            label.FontSize = 16;
            label.AutomationId = "automation_Label_OperationsIcon_libraryfilepreviewview";
            return label;
        });
    }

    private object FindResource(string key)
    {
        // The nearest ancestor defining the key wins over outer ones.
        for (Element element = this; element != null; element = element.Parent)
        {
            if (element is VisualElement visual && visual.Resources.TryGetValue(key, out var value))
                return value;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            return appValue;

        return null;
    }
}
