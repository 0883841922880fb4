/*
 * Converts a length to inches: values tagged "mm" are divided by 25.4, and others pass through
 * unchanged.
 */
namespace EmbroideryApp;

public static class Units
{
    public const string Millimeters = "mm";
    public const string Inches = "inch";

    public static double ToInches(this double val, string units = Inches)
    {
        if (units != Millimeters)
            return val;

        return val / 25.4;
    }
}
