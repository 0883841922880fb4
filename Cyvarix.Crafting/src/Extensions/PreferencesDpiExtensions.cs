namespace Cyvarix.Crafting.Extensions;

/// <summary>
/// The DPI an inserted SVG is read with (the insert image wizard stores the user's choice, 72 or 96).
/// </summary>
public static class PreferencesDpiExtensions
{
    private const string DPIforSVGKey = "DPIforSVG";
    public const int DefaultDPIforSVG = 72;

    public static void SetDPIforSVG(this IPreferences preferences, int dpi) => preferences.Set(DPIforSVGKey, dpi);

    public static int GetDPIforSVGOrDefault(this IPreferences preferences) => preferences.Get(DPIforSVGKey, DefaultDPIforSVG);
}
