/*
 * Turns a CraftingElementType value into the icon string for that element kind, for one-way
 * bindings.
 */
using System.Globalization;
using Cyvarix.Crafting.Models;
using CraftingDocumentNS;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Converters;

public class CraftingElementToIconConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {

        if (value is CraftingElementType item)
        {
            switch (item)
            {
                case CraftingElementType.group:
                    return FontIcons.Type_group;
                
                case CraftingElementType.image:
                    return FontIcons.Type_image;
                
                case CraftingElementType.capturematguide:
                    return FontIcons.Type_camera_capture_16;
                
                case CraftingElementType.path:
                    return FontIcons.Type_path;

                case CraftingElementType.lettering:
                    return FontIcons.Type_lettering;

            }
        }
        // Reached for null, for any value that is not a CraftingElementType, and for any enum
        // member without a case above.
        return $"Unknown";       
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only forward conversion is supported; a two-way binding throws here.
        throw new NotImplementedException();
    }
}
