namespace quasaBex.App.Shared.Utility
{
    public static class UnitsHelper
    {
        public const string Millimeters = "mm";
        public const string Inches = "inch";

        /// <summary>
        /// Only a value in Millimeters is divided by 25.4, so 50.8 mm becomes 2; any other units,
        /// including the default, is returned as it is.
        /// </summary>
        public static double ToInches(this double val, string units = Inches)
        {
            if (units != Millimeters)
            {
                return val;
            }
            else
            {
                return val / 25.4;
            }
        }
    }
}
