namespace quasaBex.App.Shared.Resources.Strings;

/// <summary>
/// The app's fixed interface texts that XAML reads with x:Static (the sewing technique view's labels).
/// </summary>
public static class AppResourceStrings
{
    public static string Fabric => "Fabric";
    public static string Favorites => "Favorites";
    public static string Help => "Help";
    public static string HomeThread => "Thread";
    public static string LongTouchPress => "Long touch press";
    public static string StitchLength => "Stitch length";
    public static string Stitches => "Stitches";
    public static string Tension => "Tension";
}
