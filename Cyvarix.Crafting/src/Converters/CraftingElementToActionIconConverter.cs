/*
 * Maps a bound FilmStripCraftingItem to the icon string for the path operation its crafting
 * element performs, for one-way bindings only.
 */
using System.Globalization;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;
using CraftingDocumentNS;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Converters;

public class CraftingElementToActionIconConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The result stays "Unknown" in three cases: the value is not a FilmStripCraftingItem, its
        // element is not an ICraftingDocumentPathElement, or the path type has no case below. In
        // the second case the null-conditional gives null, which matches no case.
        string icon = $"Unknown";
        
        if (value is FilmStripCraftingItem item)
        {
            switch ((item.CraftingElement as ICraftingDocumentPathElement)?.PathType)
            {
                case CraftingPathType.guide:
                    icon = FontIcons.Action_guide;
                    break;
                
                case CraftingPathType.print:
                    icon = FontIcons.Action_print;
                    break;

                case CraftingPathType.pen:
                    icon = FontIcons.Action_pen;
                    break;

                case CraftingPathType.perforated_cut:
                    icon = FontIcons.Action_perforated_cut;
                    break;

                case CraftingPathType.cut:
                    icon = FontIcons.Action_cut;
                    break;

                case CraftingPathType.score:
                    icon = FontIcons.Action_score;
                    break;
                
                case CraftingPathType.engrave:
                    icon = FontIcons.Action_engrave;
                    break;
                
                case CraftingPathType.deboss:
                    icon = FontIcons.Action_deboss;
                    break;

                // Render paths get an empty string, so they show no action icon rather than the
                // Unknown fallback.
                case CraftingPathType.Render:
                    icon = "";
                    break;
            }
        }
        return icon;       
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only forward conversion is supported; a two-way binding through this converter throws
        // here.
        throw new NotImplementedException();
    }
}
