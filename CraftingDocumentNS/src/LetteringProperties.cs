/*
 * Stores the font, size, spacing, line height and alignment used for lettering, and converts these
 * settings to and from strings. Each setter parses with the invariant culture and falls back to a
 * fixed default instead of throwing, so bad input still leaves every property set.
 */
using System;

namespace CraftingDocumentNS
{
    public class LetteringProperties
    {
        public string FontFamilyKey {  get; set; }
        public string FontStyleKey {  get; set; }
        public decimal SizeInMm {  get; set; }
        public int Gap {  get; set; }
        public double LineHeight {  get; set; }
        public LetteringAlignment Alignment {  get; set; }

        /// <summary>
        /// Copies all six properties into a new instance; the two key strings are shared
        /// references.
        /// </summary>
        public object Clone()
        {
            return new LetteringProperties()
            {
                FontFamilyKey = FontFamilyKey,
                FontStyleKey = FontStyleKey,
                SizeInMm = SizeInMm,
                Gap = Gap,
                LineHeight = LineHeight,
                Alignment = Alignment
            };
        }

        internal void SetLettersSize(string lettersSize)
        {
            // AllowDecimalPoint permits digits and a '.' only, with no sign, whitespace or
            // thousands separators, so "12.5" gives 12.5 but "-5" or " 12" falls back to 21.
            if (decimal.TryParse(lettersSize, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var ret))
            {
                SizeInMm = ret;
            }
            else
            {
                SizeInMm = 21;
            }
        }
        internal void SetLettersGap(string lettersGap)
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -3 "
            // gives -3, while "2.5" fails and the gap becomes 0.
            if (int.TryParse(lettersGap, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var ret))
            {
                Gap = ret;
            }
            else
            {
                Gap = 0;
            }
        }
        internal void SetLineHeight(string lineHeight)
        {
            if (float.TryParse(lineHeight, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ret))
            {
                LineHeight = ret;
            }
            else
            {
                LineHeight = 1.2;
            }
        }
        /// <summary>
        /// Produces the same strings SetAlignment accepts, so the value round-trips; any other enum
        /// value is written as "left".
        /// </summary>
        internal string GetAlignment()
        {
            return Alignment switch
            {
                LetteringAlignment.left => "left",
                LetteringAlignment.center => "center",
                LetteringAlignment.right => "right",
                _ => "left",
            };
        }
        internal void SetAlignment(string alignment)
        {
            // The comparison is case-sensitive, so "Center", an unknown value or null all become
            // left.
            if (alignment?.Equals("left") == true)
            {
                Alignment = LetteringAlignment.left;
            }
            else if (alignment?.Equals("center") == true)
            {
                Alignment = LetteringAlignment.center;
            }
            else if (alignment?.Equals("right") == true)
            {
                Alignment = LetteringAlignment.right;
            }
            else
            {
                Alignment = LetteringAlignment.left;
            }
        }
    }
}
