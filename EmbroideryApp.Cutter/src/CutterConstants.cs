/*
 * Holds the fixed IP address used as the cutter's default access point.
 */
namespace EmbroideryApp.Cutter
{
    public static class CutterConstants
    {
        public static string CutterDefaultAccessPointIP { get { return "192.168.16.254"; } }
    }
}
