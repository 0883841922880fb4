/*
 * Maps a film strip crafting item to the font icon glyph for its crafting path type, for one-way
 * use in bindings. Convert checks the value's type, picks a glyph from its PathSubType and returns
 * it as a string.
 */
using EmbroideryApp.Models;
using EmbroideryApp.Views;
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using CraftingDocumentNS;

namespace EmbroideryApp.Converters
{
    public class CraftingElementToActionIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is the fallback when the value is not a FilmStripCraftingItem or its path type
            // has no case below, so the binding always gets a string.
            string craftingWorkflowElementIcon = "Unknown";
            if (value is FilmStripCraftingItem filmStriCraftingItem)
            {
                // Each listed path type maps to one FontIcons action glyph; Perforated uses the
                // perforated-cut glyph.
                switch (filmStriCraftingItem.PathSubType)
                {
                    case CraftingPathType.Guide: 
                        craftingWorkflowElementIcon = FontIcons.Action_guide; 
                        break;
                    case CraftingPathType.Print: 
                        craftingWorkflowElementIcon = FontIcons.Action_print; 
                        break;
                    case CraftingPathType.Score: 
                        craftingWorkflowElementIcon = FontIcons.Action_score; 
                        break;
                    case CraftingPathType.Engrave:
                        craftingWorkflowElementIcon = FontIcons.Action_engrave;
                        break;
                    case CraftingPathType.Deboss: 
                        craftingWorkflowElementIcon = FontIcons.Action_deboss; 
                        break;
                    case CraftingPathType.Cut : 
                        craftingWorkflowElementIcon = FontIcons.Action_cut; 
                        break;
                    case CraftingPathType.Pen :
                        craftingWorkflowElementIcon = FontIcons.Action_pen;
                        break;
                    case CraftingPathType.Perforated:
                        craftingWorkflowElementIcon = FontIcons.Action_perforated_cut;
                        break;
                }
            }
            return craftingWorkflowElementIcon;
        }

        /// <summary>
        /// This throws, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
