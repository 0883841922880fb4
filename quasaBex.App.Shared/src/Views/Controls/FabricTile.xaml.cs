/*
 * Draws a fabric as a tile: a color layer filled from the fabric's hex color, plus an image layer
 * that shows either the fabric's base64-encoded pattern or a shared texture. Setting FabricSource
 * triggers OnDataSourceChanged, which rebuilds both layers from the new fabric. TileTextureImage
 * is only read during that rebuild, so it must be set before FabricSource to take effect.
 */
namespace quasaBex.App.Shared.Views.Controls;

using System.IO;
using quasaBex.App.Shared.Models;

public partial class FabricTile : Grid
{
    public static readonly BindableProperty FabricSourceProperty = BindableProperty.Create(
                                                    propertyName: "FabricSource",
                                                    returnType: typeof(Fabric),
                                                    declaringType: typeof(FabricTile),
                                                    defaultValue: null,
                                                    defaultBindingMode: BindingMode.OneWay,
                                                    validateValue: null,
                                                    propertyChanged: OnDataSourceChanged,
                                                    propertyChanging: null,
                                                    coerceValue: null,
                                                    defaultValueCreator: null);

    /// <summary>
    /// This property has no change callback, so changing it later does not redraw a tile that
    /// already has a fabric.
    /// </summary>
    public static readonly BindableProperty TileTextureImageProperty = BindableProperty.Create(
                                                    propertyName: "TileTextureImage",
                                                    returnType: typeof(ImageSource),
                                                    declaringType: typeof(FabricTile),
                                                    defaultValue: null,
                                                    defaultBindingMode: BindingMode.OneWay);

    public FabricTile()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Fabric source.
    /// </summary>
    public Fabric? FabricSource
    {
        get => (Fabric?)this.GetValue(FabricSourceProperty);
        set => this.SetValue(FabricSourceProperty, value);
    }

    /// <summary>
    /// Texture image shown when the fabric has no pattern.
    /// </summary>
    public ImageSource? TileTextureImage
    {
        get => (ImageSource?)this.GetValue(TileTextureImageProperty);
        set => this.SetValue(TileTextureImageProperty, value);
    }

    private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is FabricTile tile)
        {
            // A null or non-Fabric value falls through, and the tile keeps showing the previous
            // fabric.
            if (newValue is Fabric fabric)
            {
                tile.FabricColor.IsVisible = false;
                tile.FabricColor.Color = Microsoft.Maui.Graphics.Color.FromArgb(fabric.Color);
                // The color layer shows only when there is no pattern image, so a pattern hides
                // the plain color.
                tile.FabricColor.IsVisible = fabric.Pattern?.ImageSource == null;

                if (fabric.Pattern?.ImageSource != null)
                {
                    var imageData = fabric.Pattern.ImageSource;
                    // Invalid base64 throws a FormatException here. The bytes are decoded once,
                    // and the factory wraps them in a new stream on each call, so the image can be
                    // loaded more than once.
                    var imageBytes = Convert.FromBase64String(imageData);
                    tile.FabricImage.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                }
                else
                {
                    // A fabric without a pattern shows the shared texture above its visible color
                    // layer.
                    tile.FabricImage.Source = tile.TileTextureImage;
                }
            }
        }
    }
}
