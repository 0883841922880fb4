/*
 * Shortens a bound string to the character count given in the converter parameter and appends
 * "...". For example, "Bobbin" with parameter 3 becomes "Bob...", so the output is up to three
 * characters longer than the limit.
 */
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class StringTruncationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                // The parameter may be a number or text; when it is missing or not an integer, the
                // value is returned unchanged.
                if (int.TryParse(parameter?.ToString(), out int maxLength))
                {
                    // A string whose length equals the limit is not cut and gets no ellipsis.
                    if (str.Length > maxLength)
                    {
                        return str.Substring(0, maxLength) + "...";
                    }
                }
            }
            // Non-string values and strings within the limit pass through as they came in.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
