/*
 * Turns a bound answer string into a complete HTML document for display, picking the page's
 * opening markup by the platform that DeviceInfo.Platform reports at the time of each call.
 * Convert is the only entry point. It checks that the value is a string, appends one platform's
 * html, body, style and div opening, then the value itself, then the fixed closing tags, and
 * returns what the builder holds. Each call works on its own local builder, and the class declares
 * no fields, so nothing carries over between calls and no call order is required. The targetType,
 * parameter and culture arguments are never read, so the output depends only on the value and the
 * platform.
 */
using Microsoft.Maui.Devices;
using System;
using System.Globalization;
using System.Text;

namespace quasaBex.SewingAssistant.Converters
{
    /// <summary>
    /// Wraps an FAQ answer string in a full HTML page with embedded styles. The styled header is
    /// added only on iOS, WinUI or Mac Catalyst. Other platforms get the bare content, followed by
    /// the closing tags.
    /// </summary>
    public class FAQDetailsToHTMLConverter : BaseOneWayValueConverter
    {
        /// <summary>
        /// A non-string value yields an empty string, because nothing is appended to the builder in
        /// that case.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The builder is local to this call, so a converter instance used by several bindings
            // keeps no text from one conversion to the next. If the type check below fails, the
            // builder stays empty and its ToString gives an empty string, not null.
            StringBuilder sb = new StringBuilder();
            // A null value fails this pattern as well as a non-string one, so both reach the
            // return with an empty builder. An empty string does match, so on iOS, WinUI or Mac
            // Catalyst an empty answer still produces the full stylesheet and an empty mydiv
            // container. Only the platform chain below varies between branches: the value and the
            // closing tags are appended the same way on every platform. The later append passes
            // value rather than s, and because value is a string here, it adds the same text as s
            // would.
            if (value is string s)
            {
                // The page opening and stylesheet are written on every screen size, so the closing
                // tags below have their openings wherever a platform branch writes one.
                {
                    // Each platform branch writes its own copy of the stylesheet. A rule changed
                    // in one branch has to be changed in the others by hand, or the platforms
                    // drift apart.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // On iOS the body font size is given in viewport width units: 3.6vw in
                        // portrait and 2.2vw in landscape. On a 1024-unit-wide viewport that is
                        // about 37 and 22.5 CSS pixels. The font files are referenced by bare
                        // relative names, so they resolve against the web view's base location.
                        sb.Append("<html><body>\r\n" +
                                    "<style>\r\n" +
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
                                    "body {\r\n" +
                                            "color: var(--text-light);\r\n" +
                                            "padding:16px;\r\n" +
                                            "line-height: 1.3;\r\n" +
                                            "font-size: 3.6vw; \r\n" +
                                            "font-family: PoppinsLatinRegular;" +
                                    "}\r\n" +
                                    "@media screen and (orientation:landscape) {\r\n" +
                                    "body {\r\n" +
                                        "font-size: 2.2vw; \r\n" +
                                    "}\r\n" +
                                "}\r\n" +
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
                                        "list-style-type: decimal; \r\n" +
                                        "padding-left: 70px;\r\n" +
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
                                        "max-width: 100%;\r\n" +
                                        "display: block;\r\n" +
                                        "margin: auto;\r\n" +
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
                                        "margin-left: 40px;\r\n" +
                                        "margin-right: 10px;\r\n" +
                                        "height:0px;\r\n" +
                                    "}\r\n" +
                                    ".lineEnd{\r\n" +
                                        "margin-left: -20px;\r\n" +
                                        "margin-right: 20px;\r\n" +
                                        "background-color: #edeff3;\r\n" +
                                        "width: 110%;\r\n" +
                                        "height: 1px;\r\n" +
                                    "}\r\n" +

                                    "p.faqIssue{\r\n" +
                                        "color: black;\r\n" +
                                        "margin-left: 24px;\r\n" +
                                        "margin-right: 10px;\r\n" +
                                    "}\r\n" +

                                    "br{\r\n" +
                                        "margin-bottom: 5px;\r\n" +
                                    "}\r\n" +
                                    ".learningdiv{\r\n" +
                                        "margin-left: 0px;\r\n" +
                                        "margin-right: 0px;\r\n" +
                                    "}\r\n" +
                                    "@media (prefers-color-scheme: dark) {\r\n" +
                                        "body {\r\n" +
                                            "color: var(--text-dark);\r\n" +
                                            "background-color:#272727;\r\n" +
                                        "}\r\n" +
                                        "a {\r\n" +
                                            "color: var(--text-dark);\r\n" +
                                        "}\r\n" +
                                        "p.faqIssue {\r\n" +
                                            "color: var(--text-dark);\r\n" +
                                        "}\r\n" +
                                        ".lineEnd{\r\n" +
                                            "background-color: #606060;\r\n" +
                                        "}\r\n" +
                                    "}\r\n" +
                                "</style><div id='mydiv'>");
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                    {
                        // On WinUI the page hides the scrollbar, fixes the body font at 12px and
                        // limits the body to 90% width with horizontal overflow hidden. Thumbnails
                        // are capped at 100px, where iOS uses 400px.
                        sb.Append("<html><body>\r\n" +
                                    "<style>\r\n" +
                                    "::-webkit-scrollbar { display: none; } /* Chrome, Safari, Edge */\r\n" +
                                    "body { scrollbar-width: none;\r\n" +
                                    "} /* Firefox */\r\n" +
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
                                    "body {\r\n" +
                                        "font-size:12px;\r\n" +
                                        "color: var(--text-light);\r\n" +
                                        "line-height: 1.6;\r\n" +
                                        "font-family: PoppinsLatinRegular;\r\n" +
                                     "overflow-x: hidden;\r\n" +
                                      "margin: 12;\r\n" +
                                        "padding: 0;\r\n" +
                                        "width: 90%;\r\n" +
                                        "box-sizing: border-box;\r\n" +
                                    "}\r\n" +

                                    "a {\r\n" +
                                        "color: var(--text-light);\r\n" +
                                        "text-decoration: none;\r\n" +
                                        "display: block;\r\n" +
                                    "}\r\n" +
                                    "table {\r\n" +
                                        "border-collapse: separate;\r\n" +
                                        "border-spacing: 5px 5px;\r\n" +
                                    "}\r\n" +
                                    "ol {\r\n" +
                                         "padding-left: 20px;\r\n" +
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
	                                    "width: 100px;\r\n" +
                                    "}\r\n" +

                                    ".thumb {\r\n" +
                                        "max-width: 100px;\r\n" +
                                        "max-height: 100px;\r\n" +
                                    "}\r\n" +

                                    ".imageLarge {\r\n" +
                                        "max-width: 100%;\r\n" +
                                        "display: block;\r\n" +
                                        "margin: auto;\r\n" +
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
                                        "margin-left: 40px;\r\n" +
                                        "margin-right: 10px;\r\n" +
                                        "height:0px;\r\n" +
                                    "}\r\n" +
                                    ".lineEnd{\r\n" +
                                        "margin-left: -20px;\r\n" +
                                        "margin-right: 20px;\r\n" +
                                        "background-color: #edeff3;\r\n" +
                                        "width: 110%;\r\n" +
                                        "height: 1px;\r\n" +
                                    "}\r\n" +

                                    "p.faqIssue{\r\n" +
                                        "color: black;\r\n" +
                                        "margin-left: 24px;\r\n" +
                                        "margin-right: 10px;\r\n" +
                                    "}\r\n" +

                                    "br{\r\n" +
                                        "margin-bottom: 5px;\r\n" +
                                    "}\r\n" +
                                    ".learningdiv{\r\n" +
                                        "margin-left: 20px;\r\n" +
                                        "margin-right: 20px;\r\n" +
                                    "}\r\n" +
                                    "@media (prefers-color-scheme: dark) {\r\n" +
                                        "body {\r\n" +
                                            "color: var(--text-dark);\r\n" +
                                            "background-color:#272727;\r\n" +
                                        "}\r\n" +
                                        "a {\r\n" +
                                            "color: var(--text-dark);\r\n" +
                                        "}\r\n" +
                                        "p.faqIssue {\r\n" +
                                            "color: var(--text-dark);\r\n" +
                                        "}\r\n" +
                                        ".lineEnd{\r\n" +
                                            "background-color: #606060;\r\n" +
                                        "}\r\n" +
                                    "}\r\n" +
                                "</style><div id='mydiv'>");
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                    {
                        // On Mac Catalyst the page matches the WinUI stylesheet except for the
                        // body font size, which is 19px here instead of 12px.
                        sb.Append("<html><body>\r\n" +
                                "<style>\r\n" +
                                "::-webkit-scrollbar { display: none; } /* Chrome, Safari, Edge */\r\n" +
                                "body { scrollbar-width: none;\r\n" +
                                "} /* Firefox */\r\n" +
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
                                "body {\r\n" +
                                    "font-size:19px;\r\n" +
                                    "color: var(--text-light);\r\n" +
                                    "line-height: 1.6;\r\n" +
                                    "font-family: PoppinsLatinRegular;\r\n" +
                                 "overflow-x: hidden;\r\n" +
                                  "margin: 12;\r\n" +
                                    "padding: 0;\r\n" +
                                    "width: 90%;\r\n" +

                                    "box-sizing: border-box;\r\n" +
                                "}\r\n" +

                                "a {\r\n" +
                                    "color: var(--text-light);\r\n" +
                                    "text-decoration: none;\r\n" +
                                    "display: block;\r\n" +
                                "}\r\n" +
                                "table {\r\n" +
                                    "border-collapse: separate;\r\n" +
                                    "border-spacing: 5px 5px;\r\n" +
                                "}\r\n" +
                                "ol {\r\n" +
                                     "padding-left: 20px;\r\n" +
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
	                                "width: 100px;\r\n" +
                                "}\r\n" +

                                ".thumb {\r\n" +
                                    "max-width: 100px;\r\n" +
                                    "max-height: 100px;\r\n" +
                                "}\r\n" +

                                ".imageLarge {\r\n" +
                                    "max-width: 100%;\r\n" +
                                    "display: block;\r\n" +
                                    "margin: auto;\r\n" +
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
                                    "margin-left: 40px;\r\n" +
                                    "margin-right: 10px;\r\n" +
                                    "height:0px;\r\n" +
                                "}\r\n" +
                                ".lineEnd{\r\n" +
                                    "margin-left: -20px;\r\n" +
                                    "margin-right: 20px;\r\n" +
                                    "background-color: #edeff3;\r\n" +
                                    "width: 110%;\r\n" +
                                    "height: 1px;\r\n" +
                                "}\r\n" +

                                "p.faqIssue{\r\n" +
                                    "color: black;\r\n" +
                                    "margin-left: 24px;\r\n" +
                                    "margin-right: 10px;\r\n" +
                                "}\r\n" +

                                "br{\r\n" +
                                    "margin-bottom: 5px;\r\n" +
                                "}\r\n" +
                                ".learningdiv{\r\n" +
                                    "margin-left: 20px;\r\n" +
                                    "margin-right: 20px;\r\n" +
                                "}\r\n" +
                                "@media (prefers-color-scheme: dark) {\r\n" +
                                    "body {\r\n" +
                                        "color: var(--text-dark);\r\n" +
                                        "background-color:#272727;\r\n" +
                                    "}\r\n" +
                                    "a {\r\n" +
                                        "color: var(--text-dark);\r\n" +
                                    "}\r\n" +
                                    "p.faqIssue {\r\n" +
                                        "color: var(--text-dark);\r\n" +
                                    "}\r\n" +
                                    ".lineEnd{\r\n" +
                                        "background-color: #606060;\r\n" +
                                    "}\r\n" +
                                "}\r\n" +
                            "</style><div id='mydiv'>");
                    }
                }

                // The answer content is appended as raw markup, without escaping. The FAQ text
                // must therefore already be valid HTML, and any tags it opens end up inside the
                // mydiv container.
                sb.Append(value);
                // These closing tags are appended whether or not a header was written. On other
                // platforms they have no opening counterparts.
                sb.Append("</div></body></html>");
            }

            // Worked example: on WinUI, a value of "<p>Hi</p>" returns the WinUI style header
            // ending in "<div id='mydiv'>", then "<p>Hi</p>", then "</div></body></html>". On a
            // platform outside the three branches, the same value returns only
            // "<p>Hi</p></div></body></html>". Because the platform is read on every call rather
            // than once, the same converter instance gives different results on different
            // platforms without any setup.
            return sb.ToString();
        }
    }
}
