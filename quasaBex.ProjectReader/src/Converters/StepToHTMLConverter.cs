/*
 * Builds a full HTML page around an HTML fragment and resolves the image references in it. Convert
 * wraps the fragment in a head with a viewport tag, an inline style block made of the color
 * variables and the large stylesheet, and a container div. It then rewrites every image reference
 * that starts with the image_path_ prefix. A cache flag decides whether those references become
 * web addresses or base64 data URIs. For data URIs, GetImages finds each file name and reads the
 * file through GetBase64Image. Any input that is not a string yields an empty string.
 */
namespace quasaBex.ProjectReader.Converters;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using quasaBex.SewingAssistant;

public class StepToHTMLConverter : BaseOneWayValueConverter
{
    /// <summary>
    /// Stylesheet placed into every page Convert builds. Its text colors come from the --text-light
    /// and --text-dark variables that CSSGlobalVariables defines on :root. The
    /// prefers-color-scheme: dark block swaps body, link, image-frame and checklist colors. The
    /// doubled quotes in the content rules become single quotes in the emitted CSS. For checked
    /// checklist items, the ::before and ::after markers are clipped out of view, while the label
    /// itself turns gray and is struck through.
    /// </summary>
    private const string CSS_Large = @"
@font-face {
	font-family: PoppinsLatinRegular;
	src:url('PoppinsLatinRegular.ttf');
}
@font-face {
	font-family: PoppinsLatinSemibold;
	src:url('PoppinsLatinSemibold.ttf');
}
body {
	color: var(--text-light);
	background-color:#f2f2f5;
	padding:16px;
	font-size: 14px;
	line-height: 1.3;
	font-family: PoppinsLatinRegular;
}
a {
	color: var(--text-light);
	text-decoration: none;
	display: block;
}

table {
	border-collapse: separate;
	border-spacing: 5px 5px;
	font-size:60px;
}

ol {
	list-style-type: decimal;
	padding-left: 70px;
}

.play {
	position: absolute;
	left: 30px;
	top: 5px;
	width: 40px;
	height: 40px;
}

.thumbTd {
	position: relative;
	left: 0px;
	top: 0px;
	width: 400px;
	margin:auto;
}

.thumb {
	width: 400px;
	height: auto;
	margin: auto;
}

.imageLarge {
	max-width: 40%;
	display: block;
	margin: auto;
    background-color: #F2F2F5;
    border: 8px solid #FFFFFF;
    border-radius: 20px;
    padding: 2px;
}

.thumbLarge {
	max-width: 100%;
	height: 200px;
	display: block;
	margin: auto;
}

.playLarge {
	position: absolute;
	top: 50%;
	left: 50%;
	width: 100px;
	height: 100px;
	margin-top: -50px;
	margin-left: -50px;
}

.videoDiv {
	position: relative;
	top: 0px;
	left: 0px;
}

.settings {
	display: table;
	width: 100%;
}

.settingsImg {
	width: 40px;
	height: 40px;
	margin-left: auto;
	margin-right: auto;
}

.settingsText {
	display: table-cell;
	vertical-align: middle;
	background: #ffffff;
	border-top-right-radius: 5px;
	border-bottom-right-radius: 5px;
}

.setting {
	display: table-row;
	vertical-align: middle;
	width: 100%;
	height: 50px;
}

.settingSpacer {
	display: table-row;
	height: 5px;
}

.settingsImgDiv {
	display: table-cell;
	width: 50px;
	height: 50px;
	vertical-align: middle;
	background: #ffffff;
	border-top-left-radius: 5px;
	border-bottom-left-radius: 5px;
	text-align: center;
}

.contentDiv h3 {
	width: 90%;
}
.lineBetween{
	background-color: #edeff3;
	margin-left: 80px;
	margin-right: 10px;
	height:4px;
}
.lineEnd{
	margin-left: -10px;
	margin-right: 10px;
	background-color: #edeff3;
	width: 110%;
	height: 9px;
}
p.faqIssue{
	font-size:50px;
	color: black;
	margin-left: 80px;
	margin-right: 10px;
}
br{
	margin-bottom: 5px;
}
.learningdiv{
	margin-left: 0px;
	margin-right: 0px;
}
ul {
	list-style-type: none;
	padding-left: 0px;
	margin:0px;
}
.materialListsDiv{
	margin: 10px 0px 10px 0px;
	background-color: #ffffff;
	display: block;
	border-collapse: separate;
	border-spacing: 5px 5px;
	border-color:#edeff3;
	border-radius:8px;
	height:fit-content;
	width:98%;
	padding:10px;
}
.materialsListschkbox{
	vertical-align:middle;
	accent-color: #a15f9d;
}
.materialsListschkbox:checked+label {
	color: #777;
	text-decoration: line-through;
	&::before,
	&::after {
	-webkit-clip-path: inset(100%);
	clip-path: inset(100%);
	clip: rect 1px, 1px, 1px, 1px;
	height: 1px;
	overflow: hidden;
	position: absolute;
	white-space: nowrap;
	width: 1px;
	}
	&::before {
	content: ""[start of stricken text]"";
	}
	&::after {
	content: ""[end of stricken text]"";
	}
}
li label {
	display:inline-block;
	max-width:80%;
	vertical-align:middle;
	margin-left:10px;
}
.stepContentDiv{
	margin-left:10px;
    margin-right:10px;
    text-align:justify;
}
@media (prefers-color-scheme: dark) {
    body {
        color: var(--text-dark);
        background-color:#121212;
    }
    a {
        color: var(--text-dark);
    }
    .imageLarge {
	    background-color: #121212;
    }
    .materialListsDiv {
    	background-color: #121212;
    }
    .materialsListschkbox{
    	accent-color: #dec3dc;
    }
    .materialsListschkbox:checked+label {
	    color: var(--text-dark);
    }
}
";

    /// <summary>
    /// Compact variant of the large stylesheet with the same class names. It has no body padding
    /// and a default ordered-list style with 20px indent. Thumbnails are capped at 100px, divider
    /// lines are 1px and 3px instead of 4px and 9px, and the learning section gets 20px side
    /// margins.
    /// </summary>
    private const string CSS_SmallAndroid = @"
@font-face {
	font-family: PoppinsLatinRegular;
	src: url('PoppinsLatinRegular.ttf');
}
@font-face {
	font-family: PoppinsLatinSemibold;
	src:url('PoppinsLatinSemibold.ttf');
}
body {
	color: var(--text-light);
	background-color:#f2f2f5;
	font-size: 14px;
	line-height: 1.3;
	font-family: PoppinsLatinRegular;
}
a {
	color: var(--text-light);
	text-decoration: none;
	display: block;
}

table {
	border-collapse: separate;
	border-spacing: 5px 5px;
}

ol {
	padding-left: 20px;
}

.play {
	position: absolute;
	left: 30px;
	top: 5px;
	width: 40px;
	height: 40px;
}

.thumbTd {
	position: relative;
	left: 0px;
	top: 0px;
	width: 100px;
}

.thumb {
	max-width: 100px;
	max-height: 100px;
}

.imageLarge {
	max-width: 93%;
	display: block;
	margin: auto;
    background-color: #F2F2F5;
    border: 8px solid #FFFFFF;
    border-radius: 20px;
    padding: 2px;
    text-align: center;
}

.thumbLarge {
	max-width: 100%;
	height: 200px;
	display: block;
	margin: auto;
}

.playLarge {
	position: absolute;
	top: 50%;
	left: 50%;
	width: 100px;
	height: 100px;
	margin-top: -50px;
	margin-left: -50px;
}

.videoDiv {
	position: relative;
	top: 0px;
	left: 0px;
}

.settings {
	display: table;
	width: 100%;
}

.settingsImg {
	width: 40px;
	height: 40px;
	margin-left: auto;
	margin-right: auto;
}

.settingsText {
	display: table-cell;
	vertical-align: middle;
	background: #ffffff;
	border-top-right-radius: 5px;
	border-bottom-right-radius: 5px;
}

.setting {
	display: table-row;
	vertical-align: middle;
	width: 100%;
	height: 50px;
}

.settingSpacer {
	display: table-row;
	height: 5px;
}

.settingsImgDiv {
	display: table-cell;
	width: 50px;
	height: 50px;
	vertical-align: middle;
	background: #ffffff;
	border-top-left-radius: 5px;
	border-bottom-left-radius: 5px;
	text-align: center;
}

.contentDiv h3 {
	width: 90%;
}
.lineBetween{
	background-color: #edeff3;
	margin-left: 10px;
	margin-right: 10px;
	height:1px;
}
.lineEnd{
	margin-left: -10px;
	margin-right: 10px;
	background-color: #edeff3;
	width: 110%;
	height: 3px;
}
p.faqIssue{
	color: black;
	margin-left: 10px;
	margin-right: 10px;
}
br{
	margin-bottom: 5px;
}
.learningdiv{
	margin-left: 20px;
	margin-right: 20px;
}
ul {
	list-style-type: none;
	padding-left: 0px;
	margin:0px;
}
.materialListsDiv{
	margin: 10px 0px 10px 0px;
	background-color: #ffffff;
	display: block;
	border-collapse: separate;
	border-spacing: 5px 5px;
	border-color:#edeff3;
	border-radius:8px;
	height:fit-content;
	width:95%;
	padding:10px;
}
.materialsListschkbox{
	vertical-align:middle;
	accent-color: #a15f9d;
}
.materialsListschkbox:checked+label {
	color: #777;
	text-decoration: line-through;
	&::before,
	&::after {
	-webkit-clip-path: inset(100%);
	clip-path: inset(100%);
	clip: rect 1px, 1px, 1px, 1px;
	height: 1px;
	overflow: hidden;
	position: absolute;
	white-space: nowrap;
	width: 1px;
	}
	&::before {
	content: ""[start of stricken text]"";
	}
	&::after {
	content: ""[end of stricken text]"";
	}
}
li label {
	display:inline-block;
	max-width:80%;
	vertical-align:middle;
	margin-left:10px;
}
.stepContentDiv{
	margin-left:10px;
    margin-right:10px;
    text-align:justify;
}
@media (prefers-color-scheme: dark) {
    body {
        color: var(--text-dark);
        background-color:#121212;
    }
    a {
        color: var(--text-dark);
    }
    .imageLarge {
	    background-color: #121212;
    }
    .materialListsDiv {
    	background-color: #121212;
    }
    .materialsListschkbox{
    	accent-color: #dec3dc;
    }
    .materialsListschkbox:checked+label {
	    color: var(--text-dark);
    }
}
";

    /// <summary>
    /// Variant of the large stylesheet with a 40px body font and 93% wide framed images. Checklist
    /// checkboxes are enlarged to at least 35px square, the checklist box gets 15px side margins
    /// and a 12px radius, and a .li class is added. The clipped stricken-text markers here carry no
    /// 1px size.
    /// </summary>
    private const string CSS_SmallIOS = @"
@font-face {
	font-family: PoppinsLatinRegular;
	src:url('PoppinsLatinRegular.ttf');
}
@font-face {
	font-family: PoppinsLatinSemibold;
	src:url('PoppinsLatinSemibold.ttf');
}
body {
	color: var(--text-light);
	background-color:#f2f2f5;
	padding:16px;
	font-size: 40px;
	line-height: 1.3;
	font-family: PoppinsLatinRegular;
}
a {
	color: var(--text-light);
	text-decoration: none;
	display: block;
}

table {
	border-collapse: separate;
	border-spacing: 5px 5px;
	font-size:60px;
}

ol {
	list-style-type: decimal;
	padding-left: 70px;
}

.play {
	position: absolute;
	left: 30px;
	top: 5px;
	width: 40px;
	height: 40px;
}

.thumbTd {
	position: relative;
	left: 0px;
	top: 0px;
	width: 400px;
	margin:auto;
}

.thumb {
	width: 400px;
	height: auto;
	margin: auto;
}

.imageLarge {
	max-width: 93%;
	display: block;
	margin: auto;
    background-color: #F2F2F5;
    border: 8px solid #FFFFFF;
    border-radius: 20px;
    padding: 2px;
    text-align: center;
}

.thumbLarge {
	max-width: 100%;
	height: 200px;
	display: block;
	margin: auto;
}

.playLarge {
	position: absolute;
	top: 50%;
	left: 50%;
	width: 100px;
	height: 100px;
	margin-top: -50px;
	margin-left: -50px;
}

.videoDiv {
	position: relative;
	top: 0px;
	left: 0px;
}

.settings {
	display: table;
	width: 100%;
}

.settingsImg {
	width: 40px;
	height: 40px;
	margin-left: auto;
	margin-right: auto;
}

.settingsText {
	display: table-cell;
	vertical-align: middle;
	background: #ffffff;
	border-top-right-radius: 5px;
	border-bottom-right-radius: 5px;
}

.setting {
	display: table-row;
	vertical-align: middle;
	width: 100%;
	height: 50px;
}

.settingSpacer {
	display: table-row;
	height: 5px;
}

.settingsImgDiv {
	display: table-cell;
	width: 50px;
	height: 50px;
	vertical-align: middle;
	background: #ffffff;
	border-top-left-radius: 5px;
	border-bottom-left-radius: 5px;
	text-align: center;
}

.contentDiv h3 {
	width: 90%;
}
.lineBetween{
	background-color: #edeff3;
	margin-left: 80px;
	margin-right: 10px;
	height:4px;
}
.lineEnd{
	margin-left: -10px;
	margin-right: 10px;
	background-color: #edeff3;
	width: 110%;
	height: 9px;
}
p.faqIssue{
	font-size:50px;
	color: black;
	margin-left: 80px;
	margin-right: 10px;
}
br{
	margin-bottom: 5px;
}
.learningdiv{
	margin-left: 0px;
	margin-right: 0px;
}
ul {
	list-style-type: none;
	padding-left: 0px;
	margin:0px;
}
.li{
	margin:0px 10px;
}
.materialListsDiv{
	margin: 10px 15px 10px 15px;
	background-color: #ffffff;
	display: block;
	border-collapse: separate;
	border-spacing: 5px 5px;
	border-color:#edeff3;
	border-radius:12px;
	height: fit-content;
	width:95%;
	padding:10px;
}
.materialsListschkbox{
	vertical-align:middle;
	accent-color: #a15f9d;
	height:35px;
	width:35px;
	min-width:35px;
	min-height:35px;
}
.materialsListschkbox:checked+label {
	color: #777;
	text-decoration: line-through;
	&::before,
	&::after {
	-webkit-clip-path: inset(100%);
	clip-path: inset(100%);
	clip: rect 1px, 1px, 1px, 1px;
	overflow: hidden;
	position: absolute;
	white-space: nowrap;
	}
	&::before {
	content: ""[start of stricken text]"";
	}
	&::after {
	content: ""[end of stricken text]"";
	}
}
li label {
	display:inline-block;
	max-width:90%;
	vertical-align:middle;
	margin-left:10px;
}
.stepContentDiv{
	margin-left:10px;
    margin-right:10px;
    text-align:justify;
}
@media (prefers-color-scheme: dark) {
    body {
        color: var(--text-dark);
        background-color:#121212;
    }
    a {
        color: var(--text-dark);
    }
    .imageLarge {
	    background-color: #121212;
    }
    .materialListsDiv {
    	background-color: #121212;
    }
    .materialsListschkbox{
    	accent-color: #dec3dc;
    }
    .materialsListschkbox:checked+label {
	    color: var(--text-dark);
    }
}
";

    /// <summary>
    /// The device-width viewport with initial scale 1 keeps the page at screen width instead of a
    /// zoomed-out desktop layout.
    /// </summary>
    private const string HtmlHeadWithViewportScaling = @"<head>
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
</head>";

    /// <summary>
    /// Defines the two text colors on :root so they apply document-wide, whatever their position in
    /// the style block.
    /// </summary>
    private const string CSSGlobalVariables = @"
:root {
    --text-light: #444444;
    --text-dark: #F4F4FA;
}";

    /// <summary>
    /// Converts physical pixels to density-independent units by dividing by the main display's
    /// density. The int cast truncates toward zero, so 1080 px at density 2.75 gives 392.7, which
    /// becomes 392.
    /// </summary>
    public static int PixelsToDp(float pixelValue)
    {
        var displayMetrics = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;

        return (int)(pixelValue / displayMetrics.Density);
    }

    /// <summary>
    /// Non-string values skip every branch and return the empty StringBuilder's text, which is an
    /// empty string.
    /// </summary>
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        StringBuilder html = new StringBuilder();

        if(value is string)
        {
            var displayMetrics = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
            var screenWidthInDp = PixelsToDp((float)displayMetrics.Width);
            var screenHeightInDp = PixelsToDp((float)displayMetrics.Height);

            // Opens html, head, body and the style block with the variables followed by the large
            // stylesheet. It also opens the mydiv container, which the append after the fragment
            // closes.
            html.AppendLine("<html>\r\n" + HtmlHeadWithViewportScaling + "\r\n<body>" + "<style>" + CSSGlobalVariables + CSS_Large + "</style><div id='mydiv'>");

            string htmlText = "";
            // When the flag is set, images are left to be loaded by address and no local files are
            // read. Otherwise each referenced file is embedded inline.
            if (DataCache.IsImageUpdateNeeded)
            {
                // Replaces every image_path_ occurrence with a fixed web address base, so the file
                // name that follows the prefix becomes the rest of the URL.
                htmlText = ((string)value).Replace("image_path_", $"https://images-staging.example/");
            }
            else
            {
                htmlText = GetImages((string)value);
            }
            html.Append(htmlText);
            html.Append("</div></body></html>");
        }

        return html.ToString();
    }

    /// <summary>
    /// Scans the fragment for image_path_ references and replaces each one with a data URI built
    /// from the local file of that name.
    /// </summary>
    private string GetImages(string content)
    {
        // The lazy group captures the text between image_path_ and the first following
        // quote-and-angle-bracket. For example, src="image_path_a.png"> yields the group a.png.
        string pattern = Regex.Escape("image_path_") + "(.*?)" + Regex.Escape("\">");
        Dictionary<string, string> imagePathToBase64Map = new Dictionary<string, string>();

        // Singleline lets the dot cross line breaks, so a reference split over lines still
        // matches. The matches come from the string as passed in, so the reassignments of content
        // below do not change which matches are visited.
        MatchCollection matches = Regex.Matches(content, pattern, RegexOptions.Singleline);

        foreach (Match match in matches)
        {
            // The trimmed name is used both for the file path and for the replaced text. A name
            // padded with spaces before the closing quote therefore loses the space in the path,
            // and the space stays after the replacement.
            string fileName = match.Groups[1].Value.Trim();
            // A missing or unreadable file makes File.ReadAllBytes throw. The exception leaves
            // GetImages, and Convert returns no page.
            string base64Result = GetBase64Image(Path.Combine(Constants.SewingAssistantImageFolderPath, fileName));
            // The MIME type comes from substring checks in the order png, svg, webp, with jpeg for
            // anything else. A name such as b.png.webp is therefore labelled png, and b.gif is
            // labelled jpeg.
            if (fileName.Contains(".png"))
            {
                // Replace rewrites every occurrence of this prefix and name at once. A later match
                // for the same name finds nothing left to replace, though its file is still read
                // again.
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), $"data:image/png;base64,{base64Result}");
            }
            else if(fileName.Contains(".svg"))
            {
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), $"data:image/svg+xml;base64,{base64Result}");
            }
            else if (fileName.Contains(".webp"))
            {
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), $"data:image/webp;base64,{base64Result}");
            }
            else
            {
                content = content.Replace("image_path_" + match.Groups[1].Value.Trim(), $"data:image/jpeg;base64,{base64Result}");
            }
        }

        return content;
    }

    /// <summary>
    /// Reads the whole file into memory and encodes it. Base64 emits 4 characters per 3 bytes, so a
    /// 300-byte image becomes 400 characters.
    /// </summary>
    private string GetBase64Image(string imagePath)
    {
        byte[] imageBytes = File.ReadAllBytes(imagePath);
        return System.Convert.ToBase64String(imageBytes);
    }
}
