/*
 * Builds a complete HTML page for a web view from a step's text: a fixed stylesheet with light and
 * dark colour schemes and orientation-dependent image sizes, then the step body inside a div, then
 * the closing tags. When the text contains the marker [{"video":, it is parsed as a JSON array and
 * the "steps" field of its first element is used as the body. Image placeholders that start with
 * image_path_ are then either rewritten to a remote base URL when DataCache.IsImageUpdateNeeded is
 * set, or replaced by base64 data URIs through GetImages and GetBase64Image, which read files from
 * the local image folder. A non-string value yields an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui.Devices;
using Newtonsoft.Json.Linq;

namespace quasaBex.SewingAssistant.Converters
{
    public class StepToHTMLConverter : BaseOneWayValueConverter
    {
        /// <summary>
        /// Builds the page in a fixed order: the stylesheet and the opening div, then the resolved
        /// body, then the closing tags.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The builder starts empty, so any non-string value returns "".
            StringBuilder sb = new StringBuilder();
            // Only string values produce markup; null and other types skip the whole block.
            if (value is string s)
            {
                // The page opening and stylesheet are written on every screen size, so the closing tags
                // below always have their openings; the same CSS is used on every platform.
                sb.Append("<html><body>\r\n" +
                                "<style>\r\n" +
                                "::-webkit-scrollbar { display: none; } /* Chrome, Safari, Edge */\r\n" +
                                "body { scrollbar-width: none; } /* Firefox */\r\n" +
                                ":root {\r\n" +
                                "--text-light: #444444;\r\n" +
                                "--text-dark: #F4F4FA;\r\n" +
                            "}\r\n" +
                            "@font-face {\r\n" +
                                "font-family: PoppinsLatinRegular;\r\n" +
                                "src:url('PoppinsLatinRegular.ttf');\r\n" +
                            "}\r\n" +
                            "@font-face {\r\n" +
                                "font-family: PoppinsLatinSemibold;\r\n" +
                                "src:url('PoppinsLatinSemibold.ttf');\r\n" +
                            "}\r\n" +
                          "@media screen and (orientation:portrait) {\r\n" +
                              ".imageLarge {\r\n" +
                                  "max-width: 75%;\r\n" +
                                  "height: auto;\r\n" +
                              "}\r\n" +
                          "}\r\n" +
                          "@media screen and (orientation:landscape) {\r\n" +
                              ".imageLarge {\r\n" +
                                  "max-width: 55%;\r\n" +
                                  "height: auto;\r\n" +
                              "}\r\n" +
                          "}\r\n" +
                                "body {\r\n" +
                                        "background-color: #f6f6fa;\r\n" +
                                        "color: var(--text-light);\r\n" +
                                        "margin-bottom: 150px;\r\n" +
                                        "padding:16px;\r\n" +
                                        "font-size: 14px;" +
                                            "line-height: 1.6;\r\n" +
                                        "font-family: PoppinsLatinRegular;" +
                                "}  \r\n" +
                            "a {\r\n" +
                                "color: var(--text-light);\r\n" +
                                "text-decoration: none;\r\n" +
                                "display: block;\r\n" +
                            "}\r\n" +

                            "table {\r\n" +
                                "border-collapse: separate;\r\n" +
                                "border-spacing: 5px 5px;\r\n" +
                                "font-size:60px;\r\n" +
                            "}\r\n" +

                            "ol {\r\n" +
                                "list-style-type: decimal;\r\n" +
                            "}\r\n" +

                            ".play {\r\n" +
                                "position: absolute;\r\n" +
                                "left: 30px;\r\n" +
                                "top: 5px;\r\n" +
                                "width: 40px;\r\n" +
                                "height: 40px;\r\n" +
                            "}\r\n" +

                            ".thumbTd {\r\n" +
	                            "position: relative;\r\n" +
	                            "left: 0px;\r\n" +
	                            "top: 0px;\r\n" +
                                "width: 400px;\r\n" +
                                "magin:auto;\r\n" +
                            "}\r\n" +

                            ".thumb {\r\n" +
                                "width: 400px;\r\n" +
                                "height: auto;\r\n" +
                                "margin: auto;\r\n" +
                            "}\r\n" +

                            ".imageLarge {\r\n" +
                                "display: block;\r\n" +
                                "max-width: 350px;\r\n" +
                                "max-height: 350px;\r\n" +
                                "margin: auto;\r\n" +
                                "background-color: #F2F2F5;\r\n" +
                                "border: 8px solid #FFFFFF;\r\n" +
                                "border-radius: 20px;\r\n" +
                                "padding: 2px;\r\n" +
                                "margin-top: 30px;\r\n" +
                            "}\r\n" +

                            ".thumbLarge {\r\n" +
                                "max-width: 100%;\r\n" +
                                "height: 200px;\r\n" +
                                "display: block;\r\n" +
                                "margin: auto;\r\n" +
                            "}\r\n" +
                            ".playLarge {\r\n" +
                               "position: absolute;\r\n" +
                               "top: 50%;\r\n" +
                               "left: 50%;\r\n" +
                               "width: 100px;\r\n" +
                               "height: 100px;\r\n" +
                               "margin-top: -50px;\r\n" +
                               "margin-left: -50px;\r\n" +
                            "}\r\n" +

                            ".videoDiv {\r\n" +
                                "position: relative;\r\n" +
                                "top: 0px;\r\n" +
                                "left: 0px;\r\n" +
                            "}\r\n" +

                            ".settings {\r\n" +
                                "display: table;\r\n" +
                                "width: 100%;\r\n" +
                            "}\r\n" +

                            ".settingsImg {\r\n" +
                                "width: 40px;\r\n" +
                                "height: 40px;\r\n" +
                                "margin-left: auto;\r\n" +
                                "margin-right: auto;\r\n" +
                            "}\r\n" +

                            ".settingsText {\r\n" +
                                "display: table-cell;\r\n" +
                                "vertical-align: middle;\r\n" +
                                "background: #ffffff;\r\n" +
                                "border-top-right-radius: 5px;\r\n" +
                                "border-bottom-right-radius: 5px;\r\n" +
                            "}\r\n" +

                            ".setting {\r\n" +
                                "display: table-row;\r\n" +
                                "vertical-align: middle;\r\n" +
                                "width: 100%;\r\n" +
                                "height: 50px;\r\n" +
                            "}\r\n" +

                            ".settingSpacer {\r\n" +
                                "display: table-row;\r\n" +
                                "height: 5px;\r\n" +
                            "}\r\n" +

                            ".settingsImgDiv {\r\n" +
                                "display: table-cell;\r\n" +
                                "width: 50px;\r\n" +
                                "height: 50px;\r\n" +
                                "vertical-align: middle;\r\n" +
                                "background: #ffffff;\r\n" +
                                "border-top-left-radius: 5px;\r\n" +
                                "border-bottom-left-radius: 5px;\r\n" +
                                "text-align: center;\r\n" +
                            "}\r\n" +

                            ".contentDiv h3 {\r\n" +
                                "width: 90%;\r\n" +
                            "}\r\n" +

                            ".lineBetween{\r\n" +
                                "background-color: #edeff3;\r\n" +
                                "margin-left: 80px;\r\n" +
                                "margin-right: 10px;\r\n" +
                                "height:4px;\r\n" +
                            "}\r\n" +
                            ".lineEnd{\r\n" +
                                "margin-left: -10px;\r\n" +
                                "margin-right: 10px;\r\n" +
                                "background-color: #edeff3;\r\n" +
                                "width: 110%;\r\n" +
                                "height: 9px;\r\n" +
                            "}\r\n" +

                            "p.faqIssue{\r\n" +
                                "font-size:50px;\r\n" +
                                "color: black;\r\n" +
                                "margin-left: 80px;\r\n" +
                                "margin-right: 10px;\r\n" +
                            "}\r\n" +

                            "br{\r\n" +
                                "margin-bottom: 5px;\r\n" +
                            "}\r\n" +
                            ".learningdiv{\r\n" +
                                "margin-left: 0px;\r\n" +
                                "margin-right: 0px;\r\n" +
                                "margin-top: -25px;\r\n" +
                            "}\r\n" +
                            "h3{\r\n" +
                                "margin-top: 25px;\r\n" +
                            "}\r\n" +
                            "@media (prefers-color-scheme: dark) {\r\n" +
                                "body {\r\n" +
                                    "background-color: #272727;\r\n" +
                                    "color: var(--text-dark);\r\n" +
                                "}\r\n" +
                                "a {\r\n" +
                                    "color: var(--text-dark);\r\n" +
                                "}\r\n" +
                                ".imageLarge{\r\n" +
                                    "border: 8px solid #3D3D3D;\r\n" +
                                "}\r\n" +
                            "}\r\n" +
                        "</style><div id='mydiv'>");

                // sJson starts as the raw text and is replaced only when the video marker is
                // found.
                string sJson = (string)value;

                // The marker is a plain substring test, so the text [{"video": anywhere triggers
                // parsing, and JArray.Parse throws if the whole string is not a JSON array.
                if (sJson.Contains("[{\"video\":"))
                {
                    JArray stepData = JArray.Parse(sJson);
                    // The null-conditional operators turn a missing "steps" property into null; a
                    // string value comes back as its plain text, while an array with no elements
                    // throws at index 0.
                    sJson = stepData[0]?["steps"]?.ToString();
                }

                // Falls back to the original text when no steps were found or they were empty, so
                // [{"video":"x"}] without a "steps" field renders the raw JSON as the body.
                s = string.IsNullOrEmpty(sJson) ? (string)value : sJson;

                // With the flag set, only the prefix is swapped for the remote base URL, so
                // image_path_a.png becomes that base followed by a.png. Otherwise every image is
                // inlined from local files.
                s = DataCache.IsImageUpdateNeeded
                    ? s.Replace("image_path_", "https://images.example/")
                    : GetImages(s);

                // The body lands inside the div opened at the end of the stylesheet block.
                sb.Append(s);

                // Closes the div, body and html elements opened above; this runs only on the
                // string path, where those openings were written.
                sb.Append("</div></body></html>");
            }

            // Returns the full page for a string value, or "" for any other value.
            return sb.ToString();
        }
        /// <summary>
        /// Replaces each image_path_ placeholder with a data URI holding the base64 bytes of the
        /// named file from the local image folder. The MIME type is chosen from the extension found
        /// in the name.
        /// </summary>
        private string GetImages(string content)
        {
            // The lazy group with Singleline captures the shortest text, line breaks included,
            // between the prefix and the next '> so in src='image_path_a.png'> the capture is
            // a.png.
            var regex = new Regex(Regex.Escape("image_path_") + "(.*?)" + Regex.Escape("'>"), RegexOptions.Singleline);

            // Matches are taken from the content as it was before the loop, so reassigning content
            // inside the loop does not change which placeholders are visited.
            foreach (Match matchGroup in regex.Matches(content))
            {

                // Trim removes whitespace around the captured name before it is used as a file
                // name.
                var imageName = matchGroup.Groups[1].Value.Trim();

                // The file name is resolved relative to Constants.SewingAssistantImageFolderPath.
                var imagePath = Path.Combine(Constants.SewingAssistantImageFolderPath, imageName);

                // The file is read for every match, even when a name repeats; the first Replace
                // already swaps every occurrence, so a repeated match finds nothing left to
                // replace.
                var base64Image = GetBase64Image(imagePath);

                // Contains is tested in the order png, svg, webp, and the first hit wins; any
                // other name, such as a.jpg or a name with no extension, is labelled image/jpeg.
                if (imageName.Contains(".png"))
                    content = content.Replace("image_path_" + matchGroup.Groups[1].Value.Trim(), "data:image/png;base64," + base64Image);
                else if (imageName.Contains(".svg"))
                    content = content.Replace("image_path_" + matchGroup.Groups[1].Value.Trim(), "data:image/svg+xml;base64," + base64Image);
                else if (imageName.Contains(".webp"))
                    content = content.Replace("image_path_" + matchGroup.Groups[1].Value.Trim(), "data:image/webp;base64," + base64Image);
                else
                    content = content.Replace("image_path_" + matchGroup.Groups[1].Value.Trim(), "data:image/jpeg;base64," + base64Image);
            }

            // Only the prefix and name are replaced, so the trailing '> of each placeholder stays
            // in place and closes the attribute around the data URI.
            return content;
        }

        private string GetBase64Image(string imagePath)
        {
            // File.ReadAllBytes throws when the file is missing, and the exception propagates out
            // of Convert.
            return System.Convert.ToBase64String(File.ReadAllBytes(imagePath));
        }

    }
}
