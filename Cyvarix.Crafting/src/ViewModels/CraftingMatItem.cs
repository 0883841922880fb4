namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// A cutting mat: its key (as PrepareProjectViewModel lists the mats), size in mm, icon, image and label.
/// </summary>
public class CraftingMatItem
{
    public const string keyMat24InchBy12InchLandscape = "24-inch-by-12-inch-landscape";
    public const string keyMat24InchBy12InchPortrait = "24-inch-by-12-inch-portrait";
    public const string keyMat12InchBy12Inch = "12-inch-by-12-inch";
    public const string keyMat24InchBy24Inch = "24-inch-by-24";
    public const string keyMatNone = "no-cutting-mat";

    public CraftingMatItem(string key, float heightInMm, float widthInMm, string matIcon, string matImage, string text)
    {
        Key = key;
        HeightInMm = heightInMm;
        WidthInMm = widthInMm;
        MatIcon = matIcon;
        MatImage = matImage;
        Text = text;
    }

    public string Key { get; }
    public float HeightInMm { get; }
    public float WidthInMm { get; }
    public string MatIcon { get; set; }
    public string MatImage { get; }
    public string Text { get; set; }
}

/// <summary>
/// A material size preset (key, size in mm, label); width and height -1 stand for the custom size.
/// </summary>
public class MaterialSizeItem
{
    public MaterialSizeItem(string key, float heightInMm, float widthInMm, string text)
    {
        Key = key;
        HeightInMm = heightInMm;
        WidthInMm = widthInMm;
        Text = text;
    }

    public string Key { get; }
    public float HeightInMm { get; }
    public float WidthInMm { get; }
    public string Text { get; set; }
}
