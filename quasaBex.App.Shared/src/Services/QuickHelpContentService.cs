/*
 * Builds the HTML page shown as quick help for a help id. It looks up a helpItem element in an XML
 * document embedded per module and language, turns its custom markup into HTML, and wraps it with
 * CSS from the app package plus font-face rules that carry embedded fonts as base64. Loaded
 * documents are kept in fields and reloaded only when the requested module differs from the last
 * one. Lookups fall back to the English document when the UI language has no resource or no
 * matching item. Images named by graphic elements are read from embedded resources, scaled, and
 * inlined as data URIs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using quasaBex.App.Shared.Enums;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace quasaBex.App.Shared.Services;

public class QuickHelpContentService : IQuickHelpContentService
{
    /// <summary>
    /// Document for the current UI language, or the English one when no resource exists for that
    /// language.
    /// </summary>
    private XDocument _helpItemDoc;
    /// <summary>
    /// English document used for per-item fallback, loaded on first need; it is cleared on a module
    /// change so it is reloaded for the new module.
    /// </summary>
    private XDocument _fallbackHelpItemDoc;
    private string _currentLanguage;
    private const string DefaultLanguage = "en";
    /// <summary>
    /// Module whose resources are loaded; XML, CSS and image paths are all built from its name.
    /// </summary>
    ModuleTypes _currentModule = default;
    /// <summary>
    /// Common prefix of every embedded resource name used here.
    /// </summary>
    private string _filePath = "quasaBex.App.Shared.QuickHelp.";
    private string _fontFamily = string.Empty;

    public QuickHelpContentService()
    {
        // Two-letter code such as "de"; it selects the XML resource suffix and is compared to
        // DefaultLanguage to decide whether a fallback is possible.
        _currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // The first document load uses the default module value, and the font-face CSS built next
        // is later prepended to every stylesheet.
        FetchXmlFromLocal();
        AddFontFamily();
    }

    public async Task<string> GetHelpIdContent(string helpId, string fallbackWebviewContent, ModuleTypes currentModule)
    {
        try
        {
            // A module change clears the fallback document and reloads the current one from the
            // new module's resources.
            if (_currentModule != currentModule)
            {
                _currentModule = currentModule;
                _fallbackHelpItemDoc = null;
                await FetchXmlFromLocal();
            }
            
            var helpItem = await GetHelpContentForId(helpId);
            var css = await LoadCssAsync();
            if (helpItem != null)
            {
                var heading = helpItem.Descendants("heading").FirstOrDefault()?.Value ?? "No Title";
                // ToString keeps the element's own tags and inner markup, unlike Value on heading,
                // which gives only text.
                var infoBody = helpItem.Descendants("info_body").FirstOrDefault()?.ToString() ?? "No Content";
                // Renames the wrapper tags, so the content becomes a body element nested in the
                // page body; every occurrence of the text is replaced, including any inside the
                // content.
                infoBody = infoBody.Replace("info_body", "body");
                infoBody = ReplaceXmlTagsWithHtml(infoBody);
                return BuildHtml(css, heading, infoBody);
            }
            // An unknown id still yields a styled page, with an empty heading and the caller's
            // content inserted unchanged.
            return BuildHtml(css, "", fallbackWebviewContent);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex.Message);
            // Callers receive null on any failure, including a missing CSS file for the module.
            return null;
        }
    }

    private async Task<XElement> GetHelpContentForId(string helpId)
    {
        // Only helpItem elements under a productoutput element are searched; the first with a
        // matching helpItemId wins, so duplicate ids resolve to the earliest in document order.
        var helpItem = _helpItemDoc?.Descendants("productoutput").Descendants("helpItem")
            .FirstOrDefault(h => (string)h.Attribute("helpItemId") == helpId);
        // A missed id is retried in the English document unless English is already the current
        // language.
        if (helpItem == null && _currentLanguage != DefaultLanguage)
        {
            if (_fallbackHelpItemDoc == null)
            {
                // Loaded once per module and reused by later misses.
                _fallbackHelpItemDoc = await FetchXmlForLanguage(DefaultLanguage);
            }
            helpItem = _fallbackHelpItemDoc?.Descendants("productoutput").Descendants("helpItem")
                .FirstOrDefault(h => (string)h.Attribute("helpItemId") == helpId);
        }
        return helpItem;
    }

    private async Task<string> LoadCssAsync()
    {
        // The stylesheet path uses the module name, so each module supplies its own style file in
        // a folder named after it under QuickHelp.
        using (var stream = await FileSystem.OpenAppPackageFileAsync(($"QuickHelp/{_currentModule}/Style/QuickHelpStyle.css")))
        using (var reader = new StreamReader(stream))
        {
            var cssContent = await reader.ReadToEndAsync();
            // Font rules come first so that rules in the module stylesheet can override them.
            return _fontFamily + "\n" + cssContent;
        }
    }

    private string BuildHtml(string css, string heading, string body)
    {
        return $"<html><head><meta charset='UTF-8'><style>{css}</style></head><body><h2>{heading}</h2>{body}</body></html>";
    }
    
    /// <summary>
    /// Both fonts must be found; if either resource is missing, no font rules are set and the page
    /// uses only the stylesheet's fonts.
    /// </summary>
    private async void AddFontFamily()
    {
        var regularFontBase64 = await LoadAsBase64String(_filePath + "Fonts.Poppins-Regular.ttf");
        var mediumFontBase64 = await LoadAsBase64String(_filePath + "Fonts.PoppinsLatinMedium.ttf");
        if (regularFontBase64 != null && mediumFontBase64 != null)
        {
            _fontFamily = $@"
                    @font-face {{
                        font-family: 'Poppins-Regular';
                        src: url(data:font/truetype;charset=utf-8;base64,{regularFontBase64}) format('truetype');
                    }}
                    @font-face {{
                        font-family: 'PoppinsLatinMedium';
                        src: url(data:font/truetype;charset=utf-8;base64,{mediumFontBase64}) format('truetype');
                    }}
                    body {{
                        font-family: 'Poppins-Regular';
                    }}
                    h2 {{
                        font-family: 'PoppinsLatinMedium';
                    }}";
        }
    }
    
    /// <summary>
    /// Returns null when the named manifest resource does not exist, otherwise the whole resource
    /// as base64.
    /// </summary>
    private async Task<string> LoadAsBase64String(string resourcePath)
    {
        var assembly = Assembly.GetExecutingAssembly();
        using (var fontStream = assembly.GetManifestResourceStream(resourcePath))
        {
            if (fontStream == null)
                return null;
            using (var memoryStream = new MemoryStream())
            {
                await fontStream.CopyToAsync(memoryStream);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }

    private async Task FetchXmlFromLocal()
    {
        try
        {
            _helpItemDoc = await FetchXmlForLanguage(_currentLanguage);
            if (_helpItemDoc == null && _currentLanguage != DefaultLanguage)
            {
                // English is stored in both fields, so a later per-item fallback searches the same
                // document again instead of loading it a second time.
                _helpItemDoc = _fallbackHelpItemDoc = await FetchXmlForLanguage(DefaultLanguage);
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    private async Task<XDocument> FetchXmlForLanguage(string lang)
    {
        // For language "de" the name ends in "quickhelps-de.xml"; the module name appears
        // unchanged in the folder part and lowercased in the file part.
        string resourceName = $"{_filePath}{_currentModule}.HelpContents.quasabex-{_currentModule.ToString().ToLower()}-quickhelps-{lang}.xml";

        var assembly = Assembly.GetExecutingAssembly();
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
            if (stream != null)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string xmlContent = await reader.ReadToEndAsync();
                    return XDocument.Parse(xmlContent);
                }
            }
            // Null means there is no resource for this module and language; callers then try
            // English.
            return null;
        }
    }

    public string ExtractFileName(string fileref)
    {
        // The path must contain at least one slash and end in svg, png, jpeg or jpg in any case:
        // "img/a.PNG" gives "a.PNG", while "a.png" without a slash gives null.
        var match = Regex.Match(fileref, @".*/([^/]+\.(svg|png|jpeg|jpg))$", RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            return null;
        }

        return match.Groups[1].Value;
    }
    
    private string ConvertSvgToBase64(string resourceName, string scale = "100")
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourcePath = $"{_filePath}{_currentModule}.Images.{resourceName}";

            using (var resourceStream = assembly.GetManifestResourceStream(resourcePath))
            {
                if (resourceStream == null)
                {
                    Console.WriteLine($"Error: {resourceName} not found in resources.");
                    return "";
                }
                
                // scale is a percentage: "50" gives 0.5, and values above 100 or at or below 0 are
                // reset to 1, so images are only shrunk. A non-numeric scale throws, and the
                // method returns an empty string.
                float scaleValue = float.Parse(scale, CultureInfo.InvariantCulture) / 100f;
                scaleValue = (scaleValue > 1 || scaleValue <= 0) ? 1f : scaleValue;
                
                string fileExtension = Path.GetExtension(resourceName).ToLowerInvariant();
                byte[] imageBytes;

                // SVGs are scaled by rewriting the root size attributes, not by rasterizing.
                if (fileExtension.Equals(".svg", StringComparison.CurrentCultureIgnoreCase))
                {
                    using (var reader = new StreamReader(resourceStream))
                    {
                        var svgString = reader.ReadToEnd();
                        var svgDoc = new System.Xml.XmlDocument();
                        svgDoc.LoadXml(svgString);
                        
                        var svgRoot = svgDoc.DocumentElement;

                        if (svgRoot?.Name == "svg")
                        {
                            if (svgRoot.HasAttribute("width") && svgRoot.HasAttribute("height"))
                            {
                                var widthStr = svgRoot.GetAttribute("width");
                                var heightStr = svgRoot.GetAttribute("height");
                                
                                // TrimEnd removes trailing 'p' and 'x' characters, so "200px"
                                // parses as 200 and at scale 50 becomes "100px"; sizes in other
                                // units fail to parse and are left as they are.
                                if (float.TryParse(widthStr.TrimEnd("px".ToCharArray()), NumberStyles.Float, CultureInfo.InvariantCulture, out float width) &&
                                    float.TryParse(heightStr.TrimEnd("px".ToCharArray()), NumberStyles.Float, CultureInfo.InvariantCulture, out float height))
                                {
                                    svgRoot.SetAttribute("width", FormattableString.Invariant($"{width * scaleValue}px"));
                                    svgRoot.SetAttribute("height", FormattableString.Invariant($"{height * scaleValue}px"));
                                }
                            }
                            else if (svgRoot.HasAttribute("viewBox"))
                            {
                                // Without explicit sizes, the viewBox width and height become the
                                // pixel size: "0 0 24 24" at scale 50 gives 12px by 12px. Only
                                // values of four parts separated by single spaces are used.
                                var viewBox = svgRoot.GetAttribute("viewBox").Split(' ');
                                if (viewBox.Length == 4 && float.TryParse(viewBox[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float width) &&
                                    float.TryParse(viewBox[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float height))
                                {
                                    svgRoot.SetAttribute("width", FormattableString.Invariant($"{width * scaleValue}px"));
                                    svgRoot.SetAttribute("height", FormattableString.Invariant($"{height * scaleValue}px"));
                                }
                            }
                        }
                        
                        using (var stringWriter = new StringWriter())
                        using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true }))
                        {
                            svgDoc.Save(xmlWriter);
                            var modifiedSvgContent = stringWriter.ToString();
                            imageBytes = Encoding.UTF8.GetBytes(modifiedSvgContent);
                        }

                    }
                }
                else
                {
                    using (var stream = new SKManagedStream(resourceStream))
                    using (var originalBitmap = SKBitmap.Decode(stream))
                    {
                        // A 300 by 200 bitmap at scale 0.5 is resized to 150 by 100; the cast
                        // drops fractional pixels.
                        int scaledWidth = (int)(originalBitmap.Width * scaleValue);
                        int scaledHeight = (int)(originalBitmap.Height * scaleValue);
                        
                        using (var resizedBitmap = originalBitmap.Resize(new SKImageInfo(scaledWidth, scaledHeight), SKFilterQuality.High))
                        using (var resizedImage = SKImage.FromBitmap(resizedBitmap))
                        using (var encodedData = resizedImage.Encode(GetSkiaImageFormat(fileExtension), 100))
                        {
                            imageBytes = encodedData.ToArray();
                        }
                    }

                }

                var base64Chars = Convert.ToBase64String(imageBytes);
                // The MIME type comes from the file extension and matches the encoding chosen
                // above.
                return "data:" + GetMimeType(resourceName) + ";base64," + base64Chars;
            }
        }
        catch (Exception ex)
        {
            // Any failure yields an empty string, so the img tag gets an empty src.
            return string.Empty;
        }
    }

    /// <summary>
    /// Rewrites the custom markup in this order: graphic elements to inline images, link and xref
    /// to anchors, and itemlist and numlist to ul and ol. Other tags pass through unchanged.
    /// </summary>
    private string ReplaceXmlTagsWithHtml(string infoBody)
    {
        infoBody = Regex.Replace(infoBody, @"<graphic\s+[^>]*>", match =>
        {
            var fileref = Regex.Match(match.Value, @"fileref=""([^""]+)""").Groups[1].Value;
            var scaleMatch = Regex.Match(match.Value, @"scale=""([^""]+)""");
            // A missing scale attribute means full size.
            var scale = scaleMatch.Success ? scaleMatch.Groups[1].Value : "100";

            var fileName = ExtractFileName(fileref);
            if (!string.IsNullOrEmpty(fileName))
            {
                var base64Image = ConvertSvgToBase64(fileName, scale);
                return "<img src='" + base64Image + "' />";
            }
            // A graphic whose fileref has no usable file name is removed.
            return "";
        });

        infoBody = Regex.Replace(infoBody, @"<link>([^<]+)</link>", match =>
        {
            var url = match.Groups[1].Value.Trim();
            return $"<a href='https://{url}'>{url}</a>";
        });
        
        // Captures the linkend and any text up to the next tag; empty text falls back to the
        // linkend.
        infoBody = Regex.Replace(infoBody, @"<xref linkend=""([^""]+)""\s*/?>([^<]*)", match =>
        {
            var url = match.Groups[1].Value.Trim();
            var linktext = match.Groups[2].Value.Trim();
            if (String.IsNullOrEmpty(linktext))
            {
                linktext = url;
            }
            return $"<a href='https://{url}'>{linktext}</a>";
        });
        
        infoBody = Regex.Replace(infoBody, @"<(/?)itemlist\b[^>]*>", match =>
        {
            // A slash anywhere in the matched tag marks it as closing; any attributes are dropped.
            return match.Value.Contains("/") ? "</ul>" : "<ul>";
        });
        
        infoBody = Regex.Replace(infoBody, @"<(/?)numlist\b[^>]*>", match =>
        {
            return match.Value.Contains("/") ? "</ol>" : "<ol>";
        });

        return infoBody;
    }

    /// <summary>
    /// Unknown extensions get a generic binary type.
    /// </summary>
    private static string GetMimeType(string fileName) => Path.GetExtension(fileName).ToLower() switch
    {
        ".svg" => "image/svg+xml",
        ".png" => "image/png",
        ".jpg" => "image/jpeg",
        ".jpeg" => "image/jpeg",
        _ => "application/octet-stream"
    };
    
    /// <summary>
    /// Any extension other than jpg or jpeg is encoded as PNG.
    /// </summary>
    private static SKEncodedImageFormat GetSkiaImageFormat(string ext) => ext switch
    {
        ".jpg" or ".jpeg" => SKEncodedImageFormat.Jpeg,
        ".png" => SKEncodedImageFormat.Png,
        _ => SKEncodedImageFormat.Png
    };
}
