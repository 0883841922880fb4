/*
 * Builds the list of fonts the crafting editor offers by merging fonts downloaded into a local
 * folder, which a JSON style list describes, with the system font families that SkiaSharp
 * enumerates. Each font becomes a CraftingFont whose typeface, font and preview-image makers open
 * or match the font again on every call. The constructor builds a sorted snapshot under a lock,
 * and ReenumerateFonts rebuilds it. GetFonts returns every system font but only those installed
 * fonts unlocked by a subscription or a purchase. UpdateFontsSubscription sets that subscription
 * flag and the purchased SKU list, so installed fonts stay hidden until it has run.
 */
using Cyvarix.Crafting.Models.Library;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using CraftingDocumentNS;

namespace Cyvarix.Crafting.Services
{
    /// <summary>
    /// The font snapshot is read and replaced under a lock on this instance, but the subscription
    /// flag and purchased-name list are not locked.
    /// </summary>
    public class CraftingFontProvider : ICraftingFontProvider
    {
        readonly IOfflineService _offlineService;
        readonly ISecureStorage _secureStorage;
        readonly DataStorageService _dataStorageService;
        readonly ILibraryFontsService _libraryFontsService;

        /// <summary>
        /// Storage key under which the serialized purchased-fonts result is cached, so it can be
        /// reused when the service returns nothing.
        /// </summary>
        const string FontsResult = nameof(FontsResult);

        /// <summary>
        /// Snapshot replaced as a whole by UpdateFonts and read by GetFonts, both under the same
        /// lock.
        /// </summary>
        CraftingFont[] _fonts;
        /// <summary>
        /// Sample text drawn in installed-font previews; system fonts draw the sample text taken
        /// from their own name table instead.
        /// </summary>
        private string FontSample => "Font Sample";

        void UpdateFonts()
        {
            lock (this)
            {
                // ToArray forces the lazy enumeration inside the lock, so every installed font
                // file is read and every system family is matched before the lock is released.
                _fonts = Enumerate().OrderBy(x => x.Name).ToArray();
            }
        }

        readonly IPageDialogService _pageDialogService;

        public CraftingFontProvider(IOfflineService offlineService, ISecureStorage secureStorage, DataStorageService dataStorageService, ILibraryFontsService libraryFontsService)
        {
            _offlineService = offlineService;
            _secureStorage = secureStorage;
            _dataStorageService = dataStorageService;
            _libraryFontsService = libraryFontsService;
            // Resolved from the running app's service container, so Application.Current and its
            // handler must already exist when this provider is constructed.
            _pageDialogService = Application.Current.Handler.MauiContext.Services.GetService<IPageDialogService>();
            _purchasedFontsNames = new List<string>();

            // Builds the snapshot at construction time; later changes to the font folder only show
            // up after ReenumerateFonts.
            UpdateFonts();
        }

        /// <summary>
        /// Yields installed fonts first and system fonts second; the duplicate tracker applies only
        /// to system fonts, so an installed font is not checked against a system font with the same
        /// identity.
        /// </summary>
        IEnumerable<CraftingFont> Enumerate()
        {
            var alreadyEncountered = new AlreadyEncounteredFonts();
            var errors = new List<string>();

            // Each installed family yields a font, an error, or in rare cases neither; entries
            // that fail are skipped here instead of stopping the enumeration.
            foreach ((CraftingFont? font, string? error) in InstalledFonts(FontSample))
            {
                if (font != null)
                {
                    yield return font;
                }
                if (error != null)
                {
                    errors.Add(error);
                }
            }
            foreach (var f in EnumerateSystemFonts(alreadyEncountered, FontSample))
            {
                yield return f;
            }
        }

        /// <summary>
        /// Renders the sample text as a PNG preview whose height is driven toward 32 pixels, with
        /// the bitmap cropped to the measured text plus one pixel of margin on each side.
        /// </summary>
        private static Microsoft.Maui.Controls.ImageSource MakeImage(SKTypeface tf, string fontSample)
        {
            var width = 200;
            var height = 32;

            var fontsize = 20.0f;
            var paint = new SKPaint();
            var bounds = SKRect.Create(1, 1);
            // The text is measured up to four times, rescaling the size after each of the first
            // three measurements; the fourth measurement supplies the final bounds.
            for (var i = 1; i <= 4; i++)
            {
                paint = new SKPaint
                {
                    Typeface = tf,
                    TextSize = fontsize,
                    IsStroke = false,
                    Color = SKColors.Black,
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };

                paint.MeasureText(fontSample, ref bounds);
                if (i == 4)
                {
                    break;
                }

                var d = bounds.Height;

                // Scales the size by target height over measured height. For example, size 20
                // measuring 16 pixels high becomes floor(20 * 32 / 16) = 40; repeating this
                // corrects for glyphs whose height does not scale linearly.
                fontsize = (float)Math.Floor(fontsize * height / d);
                paint.TextSize = fontsize;
            }

            // The bitmap is as large as the last measured bounds, rounded up, plus 2 pixels.
            width = (int)Math.Ceiling(bounds.Width) + 2;
            height = (int)Math.Ceiling(bounds.Height) + 2;

            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                // The bounds are relative to the baseline origin, so subtracting their midpoint
                // centres the ink box. For example, top -15 and bottom 5 give MidY -5, and a
                // height of 22 puts the baseline at y = 16.
                var x = width * 0.5f - bounds.MidX;
                var y = height * 0.5f - bounds.MidY;

                canvas.DrawText(fontSample, new SKPoint(x, y), paint);
            }

            var pixmap = bitmap.PeekPixels();

            // Uses the Sub row filter at zlib level 1, which favours encoding speed over size.
            var pngOptions = new SKPngEncoderOptions(SKPngEncoderFilterFlags.Sub, 1);
            var png = pixmap.Encode(pngOptions);
            // The encoded data is captured, and each time the image source asks for a stream it
            // gets one wrapping that same data.
            return ImageSource.FromStream(() => png.AsStream());
        }

        /// <summary>
        /// Produces one CraftingFont per system family that resolves to a typeface and has a name
        /// in its name table, skipping families whose sample-name bytes were already seen.
        /// </summary>
        private static IEnumerable<CraftingFont> EnumerateSystemFonts(AlreadyEncounteredFonts alreadyEncountered, string fontSample)
        {
            var fm = SKFontManager.Default;
            foreach (var fontFamilyName in fm.FontFamilies)
            {
                // Families that the font manager lists but cannot match are skipped.
                SKTypeface tf = fm.MatchFamily(fontFamilyName);
                if (tf == null)
                {
                    continue;
                }

                string? name = null;
                byte[]? sampleName = null;
                string? sampleText = null;
                if (tf.ParseInfoInFontNameTable(out (string Name, byte[] SampleName, string SampleText) info))
                {
                    name = info.Name;
                    sampleName = info.SampleName;
                    sampleText = info.SampleText;
                }
                // A family is skipped when name-table parsing fails or gives an empty name.
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                // Add returns no only the first time these bytes are seen, so later families with
                // identical sample-name bytes are dropped.
                if (alreadyEncountered.Add(sampleName!) != AlreadyEncounteredFonts.IsAlreadyEncountered.no)
                {
                    continue;
                }
                alreadyEncountered.Add(sampleName!);

                // Each maker call matches the family again and returns a new typeface instead of
                // reusing tf.
                Func < SKTypeface > maker = () => fm.MatchFamily(fontFamilyName);
                var fontStyleSet = fm.GetFontStyles(fontFamilyName);

                // Pairs each style with its platform style name and index, so FontStyles2 and
                // TypefaceForStyle work from the same ordered array.
                var fontStyles = fontStyleSet.Select((x, index) => (x, name: fontStyleSet.GetStyleName(index), index)).ToArray();

                // The font key is "system-" plus the Base64 of the sample-name bytes; GetFonts
                // relies on that prefix.
                var f = new CraftingFont
                {
                    Name = name,
                    ImageMaker = () => MakeImage(maker(), sampleText!),
                    FontMaker = () => maker().ToFont(),
                    TypefaceMaker = () => maker(),
                    TypefaceForStyle = style =>
                    {
                        // A system style is matched by comparing key strings such as "width=5,
                        // weight=700, slant=Upright"; any other style type, or a key with no
                        // match, falls back to the family's default typeface.
                        if (style is SystemFontStyleInfo)
                        {
                            var match2 = fontStyles.Where(fontStyle_index => SystemFontStyleInfo.FontStyleKeyFromStyle(fontStyle_index.x)?.Equals(style.ActiveFontStyle) ?? false);
                            if (match2.Count() > 0)
                            {
                                return fm.MatchFamily(fontFamilyName, match2.First().x);
                            }
                        }

                        return maker();
                    },
                    FontStyles2 = fontStyles.Select(x => new SystemFontStyleInfo(x.x, x.name)).ToArray(),
                    font_family_key = "system-" + System.Convert.ToBase64String(sampleName),
                    FontSample = sampleText!
                };
                yield return f;
            }
        }

        /// <summary>
        /// Rebuilds the snapshot; it does not refresh the subscription or purchase state.
        /// </summary>
        void ICraftingFontProvider.ReenumerateFonts()
        {
            UpdateFonts();
        }

        /// <summary>
        /// Returns a new list on each call, so callers may change it without affecting the
        /// snapshot.
        /// </summary>
        ICollection<CraftingFont> ICraftingFontProvider.GetFonts()
        {
            lock (this)
            {
                // Keys sort as "installed-..." before "system-...". Only these two prefixes are
                // kept, and fonts with any other key are dropped in the loop below.
                var fonts = _fonts.OrderBy(x => x.font_family_key)
                                          .ThenBy(x => x.Name)
                                          .ToList();

                var filteredInstalled = new List<CraftingFont>();
                var filteredSystem = new List<CraftingFont>();

                foreach (var f in fonts)
                {
                    if (f.font_family_key.StartsWith("installed"))
                    {
                        filteredInstalled.Add(f);
                        continue;
                    }

                    if (f.font_family_key.StartsWith("system"))
                    {
                        filteredSystem.Add(f);
                        continue;
                    }
                }

                //sort the lists
                var installedFontsList = filteredInstalled.OrderBy(x => x.Name).ToList();
                var systemFontsList = filteredSystem.OrderBy(x => x.Name).ToList();

                
                // The sorted list is reused as the result: installed fonts by name first, then
                // system fonts by name.
                fonts.Clear();

                {
                    foreach (var font in installedFontsList)
                    {
                        //add installed fonts to List only if subscription is active or the font was purchased
                        if (_hasCraftingFontSubscription || _purchasedFontsNames.Contains(font.Feature.ToLower()))
                        {
                            fonts.Add(font);
                        }
                    }
                }
                {
                    foreach (var font in systemFontsList)
                    {
                        //add all fonts to List....
                        fonts.Add(font);
                    }
                }

                return fonts;
            }
        }

        /// <summary>
        /// False until UpdateCraftingFontsFeature finds the feature, which keeps installed fonts
        /// hidden before the first check.
        /// </summary>
        bool _hasCraftingFontSubscription;


        public async Task UpdateCraftingFontsFeature()
        {
            // Cleared first, so the flag stays false if there is no user, no subscriptions, or the
            // lookup throws.
            _hasCraftingFontSubscription = false;

            // The feature name must appear among the features listed by the user's subscriptions.
            var featureToTest = "crafting-fonts";
            var user = await _offlineService.GetUserSubscriptionsAsync();
            if (user != null && 
                user.PurchasedSubscriptions != null  && user.EnumerateSubscriptionFeatures2().Contains(featureToTest))
            {
                _hasCraftingFontSubscription = true;
            }
        }

        /// <summary>
        /// Lowercased, distinct SKUs of purchased fonts, replaced as a whole by
        /// UpdateFontsSubscription.
        /// </summary>
        List<string> _purchasedFontsNames;

        public async Task UpdateFontsSubscription()
        {
            await UpdateCraftingFontsFeature();

            // Cleared before any early return, so a skipped or failed lookup leaves no purchased
            // fonts.
            _purchasedFontsNames.Clear();


            // On Mac Catalyst without internet access, the purchase lookup and the cache are both
            // skipped, so only the subscription can unlock installed fonts.
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet &&
                DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                return;
            }

            {
                List<Fonts>? fonts = null;

                var result = await _libraryFontsService.GetAllPurchasedFonts();
                if (result != null)
                {
                    // A fresh result is cached in plain data storage on Mac Catalyst and iOS, and
                    // in secure storage on other platforms.
                    var json = JsonConvert.SerializeObject(result);
                    if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                        DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                    {
                        _dataStorageService.SetData(FontsResult, json);
                    }
                    else
                    {
                        await _secureStorage.SetAsync(FontsResult, json);
                    }                    
                }
                else
                {
                    // When the service returns nothing, the last result cached on this platform is
                    // read back; with no cache, the result stays null.
                    var json = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                        DeviceInfo.Platform.Equals(DevicePlatform.iOS)
                        ? _dataStorageService.GetData(FontsResult)
                        : await _secureStorage.GetAsync(FontsResult);

                    if (json != null)
                    {
                        result = JsonConvert.DeserializeObject<FontsResult>(json);
                    }
                }
                if (result != null)
                {
                    fonts = result.Fonts;
                }

                // With no result or no font list, the purchased list stays empty.
                if (fonts == null)
                {
                    return;
                }

                // Only entries marked purchased count. Their SKUs are lowercased and deduplicated,
                // so "Serif" and "serif" become one entry.
                var subscriptions = result.Fonts.Where(f => f.isPurchased).Select(f => f.sku.ToLower()).Distinct();
                _purchasedFontsNames = subscriptions.ToList();
            }
        }

        #region - Installed Fonts -

        /// <summary>
        /// Shape of font-style-list.json: version fields plus one entry per font style file.
        /// </summary>
        public class Json
        {
            [JsonProperty("version-number")]
            public string font_version;

            [JsonProperty("version-date")]
            public string font_date;

            [JsonProperty("fonts")]
            public ICollection<JsonFontStyle> fonts;
        }

        /// <summary>
        /// One style file of an installed family; entries that share family-key form one font.
        /// </summary>
        public class JsonFontStyle
        {
            public string filename { get; set; } = default!;

            public string style { get; set; } = default!;

            [JsonProperty("style-name-key")]
            public string style_name_key { get; set; } = default!;

            public string feature { get; set; } = default!;

            public string family { get; set; } = default!;

            [JsonProperty("family-key")]
            public string family_key { get; set; } = default!;
        }

        /// <summary>
        /// Loads the downloaded style list from the folder reported by the downloader service when
        /// it is constructed; a missing or unreadable file gives an empty list.
        /// </summary>
        protected class InstalledFontData
        {
            readonly string _craftingFontLocation;
            public Json Items { get; private set; }
            public string CraftingFontLocation => _craftingFontLocation;

            public InstalledFontData()
            {
                ICraftingFontDownloaderService fontDownloaderService = Application.Current.Handler.MauiContext.Services.GetService<ICraftingFontDownloaderService>();
                _craftingFontLocation = fontDownloaderService.CraftingFontLocation;

                try
                {
                    // The style list sits beside the font files it names, and OpenFontFile
                    // resolves those names against the same folder.
                    var fo = Path.Combine(_craftingFontLocation, "font-style-list.json");
                    if (!File.Exists(fo))
                    {
                        Items = new() { fonts = new List<JsonFontStyle>() };
                    }
                    else
                    { 
                      string fontList = File.ReadAllText(fo, Encoding.UTF8);
                      Items = JsonConvert.DeserializeObject<Json>(fontList);
                    }
                }
                catch (System.Exception)
                {
                    Items = new() { fonts = new List<JsonFontStyle>() };
                }
            }

            /// <summary>
            /// Groups style entries by family key in first-seen order. For example, entries with
            /// keys A, B, A yield A with two styles and then B with one, each carrying the first
            /// entry's filename and feature.
            /// </summary>
            public IEnumerable<(string feature, string firstFontFilename, string fontFamilyKey, IEnumerable<JsonFontStyle> fontStyles)> EnumerateFontsWithStyles()
            {
                foreach (var family_key in FamilyKeysInOrder())
                {
                    // Entries with a null family key never match here, so their group is empty and
                    // is skipped below.
                    var q = Items.fonts.Where(x => x.family_key?.Equals(family_key) ?? false);
                    var w = q.Select(x => x);
                    var family = q.Select(x => x.filename).FirstOrDefault();
                    var feature = q.Select(x => x.feature).FirstOrDefault();

                    if (family != null && feature != null)
                    {
                        yield return (feature, family, family_key, w);
                    }
                }
            }

            /// <summary>
            /// Keeps file order while yielding each family key once.
            /// </summary>
            IEnumerable<string> FamilyKeysInOrder()
            {
                var encountered = new HashSet<string>();

                foreach (var family_key in Items.fonts.Select(x => x.family_key))
                {
                    if (!encountered.Contains(family_key))
                    {
                        yield return family_key;
                        encountered.Add(family_key);
                    }
                }
            }
        }

        /// <summary>
        /// Adapts one JSON style entry to the style interface; its active style is the entry's
        /// style-name key, and it has no Skia style set.
        /// </summary>
        protected class InstalledStyleItem : ICraftingFontStyleInfo
        {
            public JsonFontStyle JsonItem { get; set; }
            public string filename { get; set; }

            string ICraftingFontStyleInfo.StyleName => JsonItem.style;
            string ICraftingFontStyleInfo.InstalledFontStyleNameKey => JsonItem.style_name_key;

            string ICraftingFontStyleInfo.SystemSkiaFontStyleSet => null;

            string ICraftingFontStyleInfo.ActiveFontStyle => JsonItem.style_name_key;
        }

        /// <summary>
        /// Yields one (font, error) pair per installed family; the font is set only when its first
        /// file loads and its name table parses.
        /// </summary>
        private static IEnumerable<(CraftingFont? font, string? error)> InstalledFonts(string fontSample)
        {
            var fontData = new InstalledFontData();

            // Copies the whole file into memory so the file handle is closed before Skia reads the
            // data.
            Stream OpenFontFile(string filename)
            {
                var memoryStream = new MemoryStream();
                using (var fileStream = File.OpenRead(Path.Combine(fontData.CraftingFontLocation, filename)))
                {
                    fileStream.CopyTo(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                }
                return memoryStream;
            }

            // Loads the file of the requested installed style; any other style type yields null.
            SKTypeface? SetFontAndMakeTypeface(ICraftingFontStyleInfo styleThing)
            {
                if (styleThing is InstalledStyleItem styleItem)
                {
                    return SKTypeface.FromData(SKData.Create(OpenFontFile(styleItem.filename)));
                }
                return null;
            }

            foreach (var (feature, firstFontFilename, fontFamilyKey, fontStyles) in fontData.EnumerateFontsWithStyles())
            {
                CraftingFont? font = null;
                string? error = null;

                try
                {
                    // Every style entry of the family becomes a selectable style that keeps its
                    // own filename.
                    var styleItems = fontStyles.Select(x => new InstalledStyleItem() { JsonItem = x, filename = x.filename }).ToArray();

                    // Name comes from the first style entry's family. The typeface, font and
                    // preview makers all load the first file again on each call.
                    var craftingFont = new CraftingFont()
                    {
                        Feature = feature,
                        Name = fontStyles.ElementAt(0).family,
                        font_family_key = "installed-" + fontFamilyKey,
                        TypefaceMaker = () => SKTypeface.FromData(SKData.Create(OpenFontFile(firstFontFilename))),
                        TypefaceForStyle = SetFontAndMakeTypeface,
                        FontMaker = () => SKTypeface.FromData(SKData.Create(OpenFontFile(firstFontFilename))).ToFont(),
                        ImageMaker = () =>
                            CraftingFontProvider.MakeImage(SKTypeface.FromData(SKData.Create(OpenFontFile(firstFontFilename))), fontSample),
                        FontStyles2 = styleItems,
                    };

                    //get or make the skTypeFrace and update the skTypeFaceSample
                    SKTypeface? skTypeface = craftingFont.TypefaceMaker();

                    // Loads the first file once here to check that it parses and to take its
                    // sample text; a family that fails this is reported as an error instead of a
                    // font.
                    if (skTypeface != null && skTypeface.ParseInfoInFontNameTable(out (string Name, byte[] SampleName, string SampleText) info))
                    {
                        craftingFont.FontSample = info.SampleText;
                        font = craftingFont;
                    }

                    if (font == null)
                    {
                        error = "Error getting installed font " + firstFontFilename + ", " + fontFamilyKey;
                    }
                }
                catch (System.Exception)
                {
                    error = "Error getting installed font " + firstFontFilename + ", " + fontFamilyKey;
                }

                yield return (font, error);
            }
        }
        #endregion

        /// <summary>
        /// Tracks the font identity bytes seen so far and compares them by content rather than by
        /// array reference.
        /// </summary>
        private class AlreadyEncounteredFonts
        {
            HashSet<byte[]> _alreadyEncountered;

            public AlreadyEncounteredFonts()
            {
                _alreadyEncountered = new HashSet<byte[]>(new ByteComparer());
            }

            /// <summary>
            /// Returns no the first time a byte sequence is added and yes for every later identical
            /// sequence.
            /// </summary>
            public IsAlreadyEncountered Add(byte[] uniqueFontIdentifier)
            {
                if (_alreadyEncountered.Contains(uniqueFontIdentifier))
                {
                    return IsAlreadyEncountered.yes;
                }
                _alreadyEncountered.Add(uniqueFontIdentifier);
                return IsAlreadyEncountered.no;
            }

            /// <summary>
            /// Returns dunno without recording anything when the typeface's name table cannot be
            /// parsed.
            /// </summary>
            public IsAlreadyEncountered Add(SKTypeface typeface)
            {
                if (typeface.ParseInfoInFontNameTable(out (string Name, byte[] SampleName, string SampleText) info))
                {
                    var uniqueFontIdentifier = info.SampleName;
                    if (_alreadyEncountered.Contains(uniqueFontIdentifier))
                    {
                        return IsAlreadyEncountered.yes;
                    }
                    _alreadyEncountered.Add(uniqueFontIdentifier);
                    return IsAlreadyEncountered.no;
                }
                return IsAlreadyEncountered.dunno;
            }

            class ByteComparer : IEqualityComparer<byte[]>
            {
                public bool Equals(byte[] a, byte[] b)
                {
                    return a.Length == b.Length && a.SequenceEqual(b);
                }

                public int GetHashCode(byte[] a)
                {
                    // Rotates the hash left by 23 bits and XORs in each byte. For bytes {1, 2}: 0
                    // becomes 1, then 0x800000 ^ 2 = 0x800002.
                    uint hash = 0;
                    for (int i = 0; i < a.Length; i++)
                    {
                        hash = (hash << 23 | hash >> 9) ^ a[i];
                    }
                    return (int)hash;
                }
            }

            public enum IsAlreadyEncountered
            {
                no,
                yes,
                dunno,
            }
        }

        /// <summary>
        /// Wraps a Skia font style; its string key is what TypefaceForStyle matches against.
        /// </summary>
        private class SystemFontStyleInfo : ICraftingFontStyleInfo
        {
            SKFontStyle _fs;
            string _name;

            public SystemFontStyleInfo(SKFontStyle fontStyle, string name)
            {
                _fs = fontStyle;
                _name = name;
            }

            /// <summary>
            /// Builds a readable name from weight and slant. For example, weight 700 italic gives
            /// "Bold Italic", and weight 450 upright gives "Normal".
            /// </summary>
            static string InterpolateStyleName(SKFontStyle fs)
            {
                string Weight()
                {
                    switch (fs.Weight)
                    {
                        case 0: return "Invisible";
                        case 100: return "Thin";
                        case 200: return "Extra Light";
                        case 300: return "Light";
                        case 400: return "Normal";
                        case 500: return "Medium";
                        case 600: return "Semi Bold";
                        case 700: return "Bold";
                        case 800: return "Extra Bold";
                        case 900: return "Black";
                        case 1000: return "Extra Black";
                        default: return "Normal";
                    }
                }

                string Slant()
                {
                    switch (fs.Slant)
                    {
                        case SKFontStyleSlant.Italic: return "Italic";
                        // Upright adds no word, so a normal upright style is just "Normal".
                        case SKFontStyleSlant.Upright: return "";
                        case SKFontStyleSlant.Oblique: return "Oblique";
                        default: return "";
                    }
                }

                // Width never adds a word, so styles that differ only in width get the same
                // interpolated name.
                string Width()
                {
                    return "";
                }

                // Empty parts are dropped before joining, so no extra spaces appear.
                return string.Join(" ", new[] { Weight(), Slant(), Width() }.Where(x => !string.IsNullOrEmpty(x)));
            }

            /// <summary>
            /// Key built from width, weight and slant name; the same text serves as the active
            /// style and the style set, so equal styles compare equal.
            /// </summary>
            internal static string FontStyleKeyFromStyle(SKFontStyle fs)
            {
                return $"width={fs.Width}, weight={fs.Weight}, slant={Enum.GetName(fs.Slant.GetType(), fs.Slant)}";
            }

            string FontKey => FontStyleKeyFromStyle(_fs);

            /// <summary>
            /// The platform's style name is preferred, and the name is interpolated only when that
            /// name is empty or null.
            /// </summary>
            string ICraftingFontStyleInfo.StyleName => !string.IsNullOrEmpty(_name) ? _name : InterpolateStyleName(_fs);

            string ICraftingFontStyleInfo.SystemSkiaFontStyleSet => FontKey;

            string ICraftingFontStyleInfo.ActiveFontStyle => FontKey;

            string ICraftingFontStyleInfo.InstalledFontStyleNameKey => null;
        }
    }
}
