using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Services;

public interface IColorPickerService
{
    IEnumerable<ColorPatchRow> GetColorPalette();
    List<ColorPatch> GetRecentlyUsedColors();
    void AddColor(ColorPatch colorPatch);
}

/// <summary>
/// The picker palette (a grey row over hue columns from ColorSwatchGenerator) and the nine most
/// recently applied colours, kept in Preferences as hex.
/// </summary>
public class ColorPickerService : IColorPickerService
{
    const string RecentColorsKey = "RecentPickerColors";
    const int MaxRecentColors = 9;
    static readonly float[] Hues = { 0, 30, 60, 120, 180, 210, 240, 280, 320 };

    private readonly IPreferences _preferences;

    public ColorPickerService(IPreferences preferences)
    {
        _preferences = preferences;
    }

    public IEnumerable<ColorPatchRow> GetColorPalette() =>
        ColorSwatchGenerator.GenerateColorSwatch(Hues, 10, 1f, 0.6f, 0.85f, 0.25f)
            .Select(row => new ColorPatchRow { Patches = new(row.Select(c => new ColorPatch { Color = c })) });

    public List<ColorPatch> GetRecentlyUsedColors() =>
        _preferences.Get(RecentColorsKey, "").Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(hex => new ColorPatch { Color = Color.FromArgb(hex) }).ToList();

    /// <summary>
    /// The colour moves to the front; a repeat is not kept twice.
    /// </summary>
    public void AddColor(ColorPatch colorPatch)
    {
        var hex = colorPatch.Color.ToArgbHex(true);
        var recent = _preferences.Get(RecentColorsKey, "").Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Where(h => h != hex).Prepend(hex).Take(MaxRecentColors);
        _preferences.Set(RecentColorsKey, string.Join(';', recent));
    }
}
