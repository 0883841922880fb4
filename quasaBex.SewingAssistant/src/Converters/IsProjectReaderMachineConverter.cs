/*
 * Tells a binding whether a machine name is a key of the mapping returned by
 * Constants.MakeProjectReaderMachineMapping. A non-string value is treated like null and gives
 * false. ConvertBack only throws.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace quasaBex.SewingAssistant.Converters
{
    public class IsProjectReaderMachineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var machine = value as string;

            // The mapping is requested anew on every conversion; only the key set is consulted,
            // not the mapped values.
            if (machine != null && Constants.MakeProjectReaderMachineMapping().ContainsKey(machine))
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
