using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class AddEmptyDescriptionMeassgeConverter : BaseOneWayValueConverter
    {

        /// <summary>
        /// A value that is not a string throws InvalidCastException.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Check if the value is null or empty
            if (value == null || string.IsNullOrEmpty((string)value))
            {
                return "No description available";
            }

            // Replace all occurrences of <i> and </i> with empty strings
            string italicOpenTag = "<i>";
            string italicCloseTag = "</i>";

            // Only italic tags are removed: "<i>Cotton</i> blend" becomes "Cotton blend"; other
            // tags stay.
            string cleanedString = ((string)value)
                .Replace(italicOpenTag, "")
                .Replace(italicCloseTag, "");

            return cleanedString;

        }
    }
}
