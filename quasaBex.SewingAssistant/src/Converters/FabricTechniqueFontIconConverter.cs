/*
 * Maps a fabric or technique name, received as a string binding value, to a glyph from FontIcons
 * so the UI can show a matching icon; names without an entry give an empty string.
 */
using System.Globalization;
using quasaBex.App.Shared.Models;

namespace quasaBex.SewingAssistant.Converters
{
    public class FabricTechniqueFontIconConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes the cast throw InvalidCastException, while null matches no
            // constant and falls to the discard arm, returning "". Matching is exact and
            // case-sensitive, so "seam" or "Seam " also gives "". Some names share a glyph: "Seam
            // Finish" and "Seam Overcast" both give Seam_overcast_24, and both zipper names give
            // Zipper_24.
            return (string)value switch
            {
                "Leather" => FontIcons.Fabric_leather_24,
                "StretchHeavy" => FontIcons.Fabric_stretch_heavy_24,
                "StretchLight" => FontIcons.Fabric_stretch_light_24,
                "StretchMedium" => FontIcons.Fabric_stretch_medium_24,
                "Vinyl" => FontIcons.Fabric_vinyl_24,
                "WovenExtraHeavy" => FontIcons.Fabric_woven_extra_heavy_24,
                "WovenHeavy" => FontIcons.Fabric_woven_heavy_24,
                "WovenLight" => FontIcons.Fabric_woven_light_24,
                "WovenMedium" => FontIcons.Fabric_woven_medium_24,
                "Seam" => FontIcons.Seam_24,
                "Seam Finish" => FontIcons.Seam_overcast_24,
                "Seam Overcast" => FontIcons.Seam_overcast_24,
                "Baste" => FontIcons.Baste_24,
                "Blind Hem" => FontIcons.Blind_hem_24,
                "Hem" => FontIcons.Hem_24,
                "Buttonhole" => FontIcons.Buttonhole_24,
                "Overcast" => FontIcons.Overcast_24,
                "Inserting a Centered Zipper" => FontIcons.Zipper_24,
                "Centered Zipper" => FontIcons.Zipper_24,
                "Sewing on Buttons" => FontIcons.Sew_on_button_24,
                _ => ""
            };
        }
    }
}
