/*
 * Builds a complete HTML page from a technique step's HTML fragment, as the result of a one-way
 * binding. Convert wraps the fragment in fixed page markup and a style block with light and dark
 * colour schemes, then resolves the image placeholders in it. When the shared
 * DataCache.IsImageUpdateNeeded flag is set, each placeholder becomes a remote address. Otherwise
 * GetImages reads each named file from the local image folder through GetBase64Image and embeds it
 * as a base64 data URI.
 */
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.SewingAssistant.Helpers;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace quasaBex.SewingAssistant.Converters;
public class TechniqueStepToHTMLConverter : BaseOneWayValueConverter
{
    /// <summary>
    /// Returns a string for every input: the empty string when value is null or not a string,
    /// otherwise the assembled page; targetType, parameter and culture are never read.
    /// </summary>
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (value is string)
        {
            // The opening markup and style block are added on every screen size, so the closing
            // tags below always have their openings.
            stringBuilder.Append("<html><body>\r\n                                <style>\r\n                                :root {\r\n                                    --text-light: #444444;\r\n                                    --text-dark: #F4F4FA;\r\n                                }\r\n                                @font-face {\r\n                                    font-family: PoppinsLatinRegular;\r\n                                    src:url('PoppinsLatinRegular.ttf');\r\n                                }\r\n                                @font-face {\r\n                                    font-family: PoppinsLatinSemibold;\r\n                                    src:url('PoppinsLatinSemibold.ttf');\r\n                                }\r\n                                body{\r\n                                    background-color: #F6F6FA;\r\n                                    color: var(--text-light);\r\n                                    line-height: 1.6;\r\n                                    font-size: 12px;\r\n                                    font-family: PoppinsLatinRegular;\r\n                                }\r\n                                \r\n                                ul li p, ol li p {\r\n                                   display: inline;\r\n                                }\r\n                                li{\r\n                                    background-color: #FFFFFF;\r\n                                    list-style-position: inside;\r\n                                    padding-top: 10px;\r\n                                    padding-left: 10px;\r\n                                    padding-bottom: 10px;\r\n                                    padding-right: 10px;\r\n                                    border-radius:5px;\r\n                                    margin-left: -40px;\r\n                                    margin-top: 10px;\r\n                                    margin-bottom: 15px;\r\n                                }\r\n                                .imageLarge {\r\n                                    max-width: 40%;\r\n                                    display: block;\r\n                                    margin: auto;\r\n                                    background-color: #F2F2F5;\r\n                                    border: 8px solid #FFFFFF;\r\n                                    border-radius: 20px;\r\n                                    padding: 2px;\r\n                                    margin-bottom: 20px;\r\n                                }\r\n                                @media (prefers-color-scheme: dark) {\r\n                                    body {\r\n                                        color: var(--text-dark);\r\n                                        background-color:#1E1E1E;\r\n                                    }\r\n                                    li{\r\n                                        background-color: #323232;\r\n                                    }\r\n                                    .imageLarge{\r\n                                        border: 8px solid #3D3D3D;\r\n                                    }\r\n                                }\r\n                            </style><div id='mydiv'>");
            // The flag is read on each call, so its value at conversion time decides the image
            // source: true rewrites every "image_path_" prefix to the remote base address and
            // keeps the file name after it, while false hands the fragment to GetImages for inline
            // embedding.
            string htmlContent = DataCache.IsImageUpdateNeeded ? ((string)value).Replace("image_path_", "https://images.sewing-content.example/") : GetImages((string)value);
            stringBuilder.Append(htmlContent);
            stringBuilder.Append("</div></body></html>");
        }
        return stringBuilder.ToString();
    }
    private string GetImages(string content)
    {
        // The lazy group captures everything after the prefix up to the first quote followed by >,
        // so for src='image_path_stitch.png'> the group is "stitch.png"; a prefix with no such
        // closing pair is not matched and stays as written.
        string replaceString = Regex.Escape("image_path_") + "(.*?)" + Regex.Escape("\'>");
        // Singleline lets the capture span line breaks, and the matches are found in the input as
        // passed in, so the replacements made inside the loop do not change which matches are
        // visited.
        foreach (Match match in Regex.Matches(content, replaceString, RegexOptions.Singleline))
        {
            string imageName = match.Groups[1].Value.Trim();
            // A missing or unreadable file makes File.ReadAllBytes throw, and the exception leaves
            // Convert without a page.
            string imageCacheBase64 = GetBase64Image(Path.Combine(Constants.SewingAssistantImageFolderPath, imageName));
            // The MIME type is chosen with Contains, checked in the order png, svg, webp, so the
            // first extension found anywhere in the name wins and a name with none of them is
            // tagged as JPEG; Replace rewrites every occurrence of that prefix plus name at once.
            if (imageName.Contains(".png"))
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), "data:image/png;base64," + imageCacheBase64);
            else if (imageName.Contains(".svg"))
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), "data:image/svg+xml;base64," + imageCacheBase64);
            else if (imageName.Contains(".webp")){
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), "data:image/webp;base64," + imageCacheBase64);}
            else
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), "data:image/jpeg;base64," + imageCacheBase64);
        }
        return content;
    }
    private string GetBase64Image(string imagePath)
    {
        // The whole file is read into memory before encoding, and base64 text is four thirds of
        // the byte count, e.g. 3000 bytes become 4000 characters.
        return System.Convert.ToBase64String(File.ReadAllBytes(imagePath));
    }
}
