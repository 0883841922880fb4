namespace quasaBex.Quilting.Views.Controls;

public static class ColorConverters
{
	/// <summary>A colour from its hex code, with or without '#'.</summary>
	public static Color FromHex(string hex) => Color.FromArgb(hex.StartsWith('#') ? hex : "#" + hex);
}
