/*
 * Classifies a bound icon value as a glyph or an image: a one-character string gives "font", an
 * empty string gives "", and a longer string gives "svg".
 */
using System;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class IconTypeConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The result is discarded; only whether the conversion throws matters, as it does
                // for "" and "ab" but not for "a".
                _ = System.Convert.ToChar(value);
            }
            catch (Exception)
            {
                if (string.IsNullOrEmpty((string)value))
                {
                    return "";
                }
                else
                {
                    return "svg";
                }
            }

            return "font";
        }
    }
}
