namespace quasaBex.App.Shared.Utility
{
    public static class UnitsHelper
    {
        public const string Millimeters = "mm";
        public const string Inches = "inch";

        /// <summary>
        /// Any units other than Millimeters, including the default, is divided by 25.4, so 50.8
        /// becomes 2.
        /// </summary>
        public static double ToInches(this double val, string units = Inches)
        {
            if (units == Millimeters)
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
