using System.Globalization;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;
using CraftingDocumentNS;

namespace Cyvarix.Crafting.Converters;

/// <summary>
/// Maps a film strip item's path subtype to a font icon glyph for its machine action.
/// </summary>
public class CraftingElementToActionIconConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returned for non-item values and for any subtype not listed below.
        string icon = $"Unknown";
        
        if (value is FilmStripCraftingItem item)
        {
            switch (item.PathSubType)
            {
                case CraftingPathType.ContourGuide:
                    icon = FontIcons.Action_guide;
                    break;
                
                case CraftingPathType.Print:
                    icon = FontIcons.Action_print;
                    break;

                case CraftingPathType.Pen:
                    icon = FontIcons.Action_pen;
                    break;

                case CraftingPathType.PerforatedCut:
                    icon = FontIcons.Action_perforated_cut;
                    break;

                case CraftingPathType.Cut:
                    icon = FontIcons.Action_cut;
                    break;

                case CraftingPathType.Score:
                    icon = FontIcons.Action_score;
                    break;
                
                case CraftingPathType.Engrave:
                    icon = FontIcons.Action_engrave;
                    break;
                
                case CraftingPathType.Deboss:
                    icon = FontIcons.Action_deboss;
                    break;

                // Render items deliberately show no action icon, which is different from the
                // "Unknown" fallback.
                case CraftingPathType.Render:
                    icon = "";
                    break;
            }
        }
        return icon;       
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
