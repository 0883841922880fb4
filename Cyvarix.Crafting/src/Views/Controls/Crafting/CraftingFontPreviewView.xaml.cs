/*
 * Draws a font preview tile: a label shows the font's name and a SkiaSharp canvas draws a sample
 * string in that font, shrunk and cut with an ellipsis so it fits the canvas. Setting Source or
 * IsSelected through the bindable properties updates the label and colors and asks the canvas to
 * repaint. The paint handler builds a paint from the item's typeface and asks the nested
 * HeightCalculation for the text, size and bounds to draw. HeightCalculation first lowers the text
 * size until the text's height fits, then bisects for the longest prefix plus ellipsis whose right
 * edge fits the width, and caches that result per text, font name, canvas size and starting size.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Models;
using Microsoft.Maui.Devices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Platform;
using System.ComponentModel;



using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using The49.Maui.BottomSheet;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class CraftingFontPreviewView : ContentView
{
    /// <summary>
    /// Fetched from the app's service provider the first time a fallback sample is needed; if no
    /// II18n service exists it stays null and the literal "Font Sample" is used.
    /// </summary>
    private II18n? _i18n;
    /// <summary>
    /// Holds the localized fallback so the string lookup runs once per view.
    /// </summary>
    private string? _fontSample;

    /// <summary>
    /// Returns the item's own sample when it has a non-whitespace character, otherwise the
    /// localized default; a null Source or FontSample yields " ", which trims to empty and so also
    /// falls through to the default.
    /// </summary>
    private string FontSample
    {
        get
        {
            string? fontSample = _source?.FontSample ?? " ";
            if (!string.IsNullOrEmpty(fontSample) && fontSample.Trim().Length > 0)
            {
                return fontSample;
            }
            _i18n ??= Application.Current!.Handler.MauiContext!.Services.GetService<II18n>();
            if (_i18n == null) return "Font Sample";
            _fontSample ??= _i18n.GetString2(LanguageKeys.crafting_font_preview_sample_text, "Font Sample", null);
            return _fontSample;
        }
    }


    public CraftingFontPreviewView()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Plain property written by the IsSelectedProperty callback, so the color getters below see
    /// the bound value.
    /// </summary>
    public bool IsSelected { get; set; } = false;

    private Color ItemForegroundColor =>
        IsSelected ? AppColors.GetColor("PanelButtonPressedText") : AppColors.GetColor("PrimaryTextColor");
    private Color ItemBackgroundColor => 
        IsSelected ? AppColors.GetColor("PanelButtonPressedBackground") : AppColors.GetColor("BackgroundColor");

    /// <summary>
    /// Recolors the grid and name label; the canvas text picks up the new color on its next paint,
    /// since the paint handler reads ItemForegroundColor.
    /// </summary>
    void BumpColorsForSelectedStateChange()
    {
        grid.BackgroundColor = ItemBackgroundColor;
        label.TextColor = ItemForegroundColor;
    }

    /// <summary>
    /// Works out how to draw a sample string in a canvas of given pixel size: the text size, the
    /// text (possibly cut short) and its measured bounds, memoized per input.
    /// </summary>
    class HeightCalculation
    {
        // going to use the fontName and the sampleText for the key.  this will be cached
        // i think these 2 values are fairly unique.  of course unless the sampleText is
        // set the same as someone elses and that sample text is really long.
        class Key
        {
            /// <summary>
            /// All five fields are compared exactly in Equals, so any change in canvas pixel size
            /// or starting text size creates a new cache entry.
            /// </summary>
            public string text;
            public string fontName;
            public float controlWidthPx;
            public float controlHeightPx;
            public float textSizeInPixels;


            public override bool Equals(object obj)
            {
                return obj is Key key &&
                        text == key.text &&
                        fontName == key.fontName &&
                        controlWidthPx == key.controlWidthPx &&
                        controlHeightPx == key.controlHeightPx &&
                          textSizeInPixels == key.textSizeInPixels;
            }

            /// <summary>
            /// Mixes the same five fields that Equals compares, so equal keys get equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = 1556370573;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(text);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(fontName);
                hashCode = hashCode * -1521134295 + controlWidthPx.GetHashCode();
                hashCode = hashCode * -1521134295 + controlHeightPx.GetHashCode();
                hashCode = hashCode * -1521134295 + textSizeInPixels.GetHashCode();
                return hashCode;
            }
        }
        public class TextHeightResult
        {
            public string textToShow;
            public SKRect textBounds;
            public float textSizeForSKPaint;
        }
        /// <summary>
        /// Entries are only added here, one per distinct Key.
        /// </summary>
        private Dictionary<Key, TextHeightResult> _cache = new Dictionary<Key, TextHeightResult>();

        internal static int TextLength(string s)
        {
            return string.IsNullOrEmpty(s) ? 0 : s.Length;
        }

        internal static int ItemTextLength((string, SKRect) thing)
        {
            return TextLength(thing.Item1);
        }

        /// <summary>
        /// The paint's current TextSize becomes part of the key, so the same text and font at
        /// another starting size is computed separately; on a miss the result is computed once and
        /// stored.
        /// </summary>
        public TextHeightResult GetTextToRenderWithCache(SKPaint paint, string fontName, string sampleText, float controlWidthPx, float controlHeightPx)
        {
            float controlTextSizeInPixels = paint.TextSize;

            Key key = new Key()
            {
                text = sampleText,
                fontName = fontName,
                controlWidthPx = controlWidthPx,
                controlHeightPx = controlHeightPx,
                textSizeInPixels = controlTextSizeInPixels
            };

            if (_cache.ContainsKey(key))
            {
                return _cache[key];
            }
            else
            {
                TextHeightResult textHeightResult = GetTextToRenderNoCache(paint, sampleText, controlWidthPx, controlHeightPx);
                _cache.Add(key, textHeightResult);
                return textHeightResult;
            }
        }

        /// <summary>
        /// given a parameter with text to display, width and height.
        /// this function returns 'text' in 'textFont' at a font size, in 'paint', 
        /// that fits in a control with width and height given
        /// 
        /// this function was modified to use the bounding box of the text and then scale 
        /// font size based on the ratios of those 2 boxes.
        /// </summary>
        /// <param name="paintIn"></param>
        /// <param name="text"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        static TextHeightResult GetTextToRenderNoCache(SKPaint paintIn, string text, float width, float height)
        {
            // Works on a clone so lowering TextSize leaves the caller's paint alone; the caller
            // applies the returned size itself.
            SKPaint paint = paintIn.Clone();

            SKRect bounds = SKRect.Create(0, 0);

            string chEllipsis = "…";
            var typeface = paint.Typeface;
            // Uses three dots instead when the typeface yields no glyphs for the ellipsis
            // character or the same glyphs it gives for the replacement character U+FFFD.
            var ellipsisGlpyhs = paint.Typeface.GetGlyphs(chEllipsis);
            var missingGlyph = paint.Typeface.GetGlyphs("\uFFFD");
            if (ellipsisGlpyhs == null || ellipsisGlpyhs.Length == 0 || (ellipsisGlpyhs != null && ellipsisGlpyhs.SequenceEqual(missingGlyph ?? new ushort[] { })))
            {
                // missing glyph, use the lame ...
                chEllipsis = "...";
            }

            // good holds candidates that fit the width and bad those that overflow; Refine trims
            // them to the longest fit and the shortest overflow, which bracket the length being
            // searched for.
            List<(string, SKRect)> good = new();
            List<string> bad = new();

            void Refine()
            {
                if (good.Count() > 0)
                {
                    good = good.OrderBy(x => -AdjustedLength(x.Item1)).Take(1).ToList();
                }
                if (bad.Count() > 0)
                {
                    bad = bad.OrderBy(x => TextLength(x)).Take(1).ToList();
                }
            }

            // Length without a trailing ellipsis, so "Fon…" counts as 3 and compares directly with
            // prefixes of the original text.
            int AdjustedLength(string str)
            {
                return (str.EndsWith(chEllipsis)) ? str.Length - chEllipsis.Length : str.Length;
            }
            string originalText = (string)text.Clone();

            // Measures a candidate at the current paint size; it fits when its right edge is below
            // width, and forceGood accepts it regardless.
            void PerformPass(string h, bool forceGood)
            {
                bounds = SKRect.Create(0, 0);

                paint.MeasureText(h, ref bounds);

                if (bounds.Right < width || forceGood)
                {
                    good.Add((h, bounds));
                }
                else
                {
                    bad.Add(h);
                }
                Refine();
            }

            // Next prefix length is the rounded-up midpoint of the bracket, capped at the full
            // length; with good "Font…" (4) and bad "Font Sample" (11), z = (4 + 11 + 1) / 2 = 8,
            // giving "Font Sam…".
            string CalculateNextText()
            {
                if (good.Count > 0 && bad.Count > 0)
                {
                    int x = AdjustedLength(good.First().Item1);
                    int y = AdjustedLength(bad.First());
                    int z = (x + y + 1) / 2;
                    z = Math.Min(originalText.Length, z);
                    return originalText.Substring(0, z) + chEllipsis;
                }
                return null;
            }


            // first step, is to make text as tall as the control will allow.  
            // we are likely going to cut off the bottom and the right of the text to show.  
            // (in the process we would c lip the decenders --> ie 'y', 'j' and cross bars off 't')
            // so if we step back and find a better fit.. that's what we'll do
            for (int i = 0; i < 3; i++)
            {

                // Up to three times: measure, and if too tall scale the size by height over
                // measured height, floored and kept at least 1; e.g. size 40, measured 50, height
                // 38 gives 30.
                paint.MeasureText(text, ref bounds);
                if (bounds.Height < height)
                {
                    break;
                }
                float textSizeWas = paint.TextSize;
                float textSizeScale = (float)Math.Floor((float)(paint.TextSize * height / (bounds.Height)));
                // never go below 1 pt? hmmm.. 
                textSizeScale = Math.Max((float)1, textSizeScale);
                // Stops when flooring or the floor of 1 cannot lower the size, so the loop never
                // raises it.
                if (textSizeScale >= textSizeWas)
                {
                    break;
                }
                paint.TextSize = textSizeScale;
            }
            // sentinel results.. if both passes fail, we'll still get a value (chEllipsis).
            PerformPass(chEllipsis, true);
            // Follows the ellipsis-only pass, which always counts as a fit; if the full text fits
            // here it becomes the longest fit and no search is needed.
            PerformPass(originalText, false);

            // do the iterations.
            if (good.First().Item1 != originalText)
            {
                // At most ten bisection steps; stops once the full text fits or the fitting and
                // overflowing candidates differ by one character in length.
                for (int i = 1; i <= 10; i++)
                {
                    string v = CalculateNextText();
                    PerformPass(v, false);

                    if (good.First().Item1 == originalText ||
                        ((bad.Count > 0) && (good.First().Item1.Length + 1) == bad.Last().Length))
                    {
                        break;
                    }
                }
            }

            // The longest fitting candidate, its bounds and the final size; if nothing longer fits
            // this is the ellipsis alone.
            return new TextHeightResult()
            {
                textToShow = good.First().Item1,
                textBounds = good.First().Item2,
                textSizeForSKPaint = paint.TextSize
            };
        }
    }

    /// <summary>
    /// One instance per view, so cached results are not shared between preview tiles.
    /// </summary>
    private readonly HeightCalculation _cache = new();

    #region Bindable Backed Properties
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
        nameof(IsSelected),
        typeof(bool),
        typeof(CraftingFontPreviewView),
        defaultValue: false,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (obj, _, val) =>
        {
            var view = (CraftingFontPreviewView)obj;
            bool s = (bool)val;
            view.IsSelected = s;
            view.BumpColorsForSelectedStateChange();
            view.canvasView.InvalidateSurface();
        });

    /// <summary>
    /// Null gives an empty name label, and the paint handler then draws nothing.
    /// </summary>
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(
        nameof(Source),
        typeof(CraftingFontItem),
        typeof(CraftingFontPreviewView),
        defaultValue: default(CraftingFontItem),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: (obj, _, val) =>
        {
            var view = (CraftingFontPreviewView)obj;
            view.Source = (CraftingFontItem)val;
            view.label.Text = view.Source?.Name ?? string.Empty;
            view.BumpColorsForSelectedStateChange();
            view.canvasView.InvalidateSurface();
        });
    #endregion

    /// <summary>
    /// The setter repaints directly, and skips that while canvasView is still null.
    /// </summary>
    public CraftingFontItem? Source
    {
        get => _source;
        set
        {
            _source = value;

            // force a re-draw
            canvasView?.InvalidateSurface();
        }
    }

    private CraftingFontItem? _source;

    private void canvasView_PaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        // A typeface is made for each paint and disposed when the handler ends; with no Source
        // font nothing is drawn, not even a clear.
        using var typeface = Source?.Font?.TypefaceMaker();
        if (typeface != null)
        {
            var canvas = e?.Surface?.Canvas;

            if (canvas != null)
            {

                int width = e.Info.Width;

                canvas.Clear();
                float defaultSizeToRender = 10f;

                // 20 device-independent units scaled by display density, so the starting size is
                // in the same pixels as the canvas.
                defaultSizeToRender = 20 * (float)DeviceDisplay.MainDisplayInfo.Density;
                SKPaint paint = new SKPaint()
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColor.Parse(ItemForegroundColor.ToHex()),
                    TextSize = defaultSizeToRender,
                    Typeface = typeface,
                };

                // Fits against two pixels less than the canvas height.
                float height = e.Info.Height - 2;

                string sampleText = FontSample;

                // Source.Font is not null here, because the typeface above came from it.
                var result = _cache.GetTextToRenderWithCache(paint, Source.Font.Name, sampleText, width, height);

                paint.TextSize = result.textSizeForSKPaint;

                float textXLocation = (float)0f;
                // Puts the baseline so the measured bounds are centered vertically; with a canvas
                // 60 high and bounds MidY of -12 the baseline sits at 42, and the text starts at
                // the left edge.
                float textYLocation = (float)(((float)e.Info.Height * .5f) - result.textBounds.MidY);
                canvas.DrawText(result.textToShow, textXLocation, textYLocation, paint);
            }
        }
    }
}
