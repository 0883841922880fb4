/*
 * Returns true only when the bound CraftingPathTypeItem's Key equals the CraftingPathType passed
 * as the converter parameter, and false in every other case.
 */
using CraftingDocumentNS;
using EmbroideryApp.ViewModels;
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Converters
{
    public class CraftingPathTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a CraftingPathType value itself; a string parameter or any
            // other value type falls through to false.
            if(value is CraftingPathTypeItem craftingPathTypeItem && parameter is CraftingPathType craftingPathType)
            {
                if(craftingPathTypeItem.Key == craftingPathType)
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
}
