using System.Globalization;
using CraftingDocumentNS;
using Cyvarix.Crafting.Extensions;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// An element type's name as the panels label it (group, path, lettering); other types give the type's own name.
/// </summary>
public class CraftingElementToNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        CraftingElementType.group => I18n.Translate(nameof(LanguageKeys.common_label_group)),
        CraftingElementType.path => I18n.Translate(nameof(LanguageKeys.common_label_path)),
        CraftingElementType.lettering => I18n.Translate(nameof(LanguageKeys.common_label_lettering)),
        _ => value?.ToString()
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
