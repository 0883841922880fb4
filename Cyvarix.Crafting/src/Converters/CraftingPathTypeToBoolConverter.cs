/*
 * Yields true only when the bound CraftingPathTypeItem's Key equals the CraftingPathType passed as
 * the converter parameter.
 */
using System.Globalization;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Converters;

public class CraftingPathTypeToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value gives false. So does a parameter of another type, such as a plain string
        // from markup.
        if (value is CraftingPathTypeItem pathTypeItem && parameter is CraftingDocumentNS.CraftingPathType pathType)
        { 
            if (pathTypeItem.Key == pathType)
            {
                return true;
            }
        }
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
