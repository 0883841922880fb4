/*
 * Formats millimetre lengths for display in mm or inches and strips invalid file-name characters.
 */
namespace quasaBex.App.Shared.Utility
{
    public static class StringHelper
    {
        public enum MmOrInchPrecision
        {
            low,
            high,
        }

        public static string FormatNumberAsMmOrInch(double mmValue, MmOrInchPrecision precision, bool isMmNotInches, bool skipUnits)
        {
            string MaybeUnits()
            {
                if (skipUnits)
                    return "";
                else if (isMmNotInches)
                    return $" mm";
                else
                    return $"″";
            }
            
            if (isMmNotInches)
            {
                // Low precision gives whole millimetres and high gives one decimal; N formatting
                // adds the current culture's group separators, so 1234.56 at high gives 1,234.6 mm
                // in English cultures.
                var numDecimalPlaces = precision == MmOrInchPrecision.low ? 0 : 1;
                var formatString = $"N{numDecimalPlaces}";
                return $"{mmValue.ToString(formatString)}{MaybeUnits()}";
            }
            else
            {
                // Inches get two or three decimals, so 50.8 mm at high precision gives 2.000″.
                var numDecimalPlaces = precision == MmOrInchPrecision.low ? 2 : 3;
                var formatString = $"N{numDecimalPlaces}";
                return $"{(mmValue / 25.4f).ToString(formatString)}{MaybeUnits()}";
            }
        }


        public static string RemoveInvalidFileNameChars(string fileName)
        {
            // Each invalid character is removed in turn; the set is platform-specific, so on
            // Windows a:b?.txt becomes ab.txt.
            return Path.GetInvalidFileNameChars().Aggregate(
                fileName, 
                (current, c) => current.Replace(c.ToString(), string.Empty));
        }
    }
}
