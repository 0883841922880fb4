/*
 * Holds the fixed IP address used as the cutter's default access point.
 */
namespace Cyvarix.Crafting.Cutter
{
    public static class CutterConstants
    {
        public static string CutterDefaultAccessPointIP => @"192.168.16.254";
    }
}
