/*
 * Formats a millimetre length as millimetres or inches at a chosen precision, and strips the
 * characters the running platform forbids in file names.
 */
using System.Linq;

namespace Cyvarix.Crafting.Utility
{
    public static class StringHelpers
    {
        public enum MmOrInchPrecision
        {
            low,
            high
        }

        public static string FormatNumberAsMmOrInch(double mmValue, MmOrInchPrecision precision, bool isMmNotInches, bool skipUnits = false)
        {
            string MaybeUnits()
            {
                if (skipUnits) return "";
                if (isMmNotInches) return " mm";
                return "″";
            }


            if (isMmNotInches)
            {
                // Millimetres use 0 or 1 decimals and inches 2 or 3; the N format adds group
                // separators from the current culture, e.g. 1234.5 high gives "1,234.5 mm" in
                // en-US.
                int digits = precision == MmOrInchPrecision.low ? 0 : 1;
                string format = $"N{digits}";
                return mmValue.ToString(format) + MaybeUnits();
            }

            {
                int digits = precision == MmOrInchPrecision.low ? 2 : 3;
                string format = $"N{digits}";
                // Example: 25.4 mm at low precision prints "1.00″".
                double inchValue = mmValue / 25.4f;

                return inchValue.ToString(format) + MaybeUnits();
            }

        }

        public static string RemoveInvalidFileNameChars(string fileName)
        {
            // Removes every occurrence of each forbidden character, one character at a time.
            return System.IO.Path.GetInvalidFileNameChars().Aggregate(fileName,
                (current, c) => current.Replace(c.ToString(), string.Empty));
        }

    }
}
