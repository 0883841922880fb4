/*
 * Builds HTML fragments for project pages: a heading with a checkbox list of materials, and a step
 * page that puts an optional responsive Vimeo player before the step's heading and body. For the
 * step page, the first Vimeo video resource with nonempty content supplies the player URL. The
 * step's start and stop seconds become URL parameters, and the result is substituted into the
 * iframe template.
 */
using System.Text;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Services
{
    public class HtmlConverter : IHtmlConverter
    {
        /// <summary>
        /// A top padding of 56.25% (9/16) keeps the absolutely positioned iframe at a 16:9 ratio at
        /// any width; {vim_url} is the placeholder that receives the built URL.
        /// </summary>
        const string VimeoResponsivePlayerIframeHtml =
            "\r\n<div style=\"padding:56.25% 0 0 0;position:relative;\">\r\n" +
            "<iframe src=\"{vim_url}\"\r\n" +
            "  style=\"position:absolute;top:0;left:0;width:100%;height:100%;\"\r\n" +
            "  frameborder=\"0\"\r\n" +
            "  allow=\"autoplay; fullscreen; picture-in-picture\"\r\n" +
            "  allowfullscreen>\r\n" +
            "</iframe>\r\n</div>\r\n" +
            "<script src=\"https://player.vimeo.com/api/player.js\"></script>\r\n";

        public HtmlConverter()
        {
        }

        static string FormVimeoVideoHtmlContent(string playerUrl, (int, int)? startStop)
        {
            var url = playerUrl;
            // Example: URL u with range (5, 20) becomes u#t=5&end=20, and then the fixed options
            // below are added.
            if (startStop is { } range)
                url = playerUrl + $"#t={range.Item1}&end={range.Item2}";

            // These options are appended whether or not a range was given.
            url += "&loop=1&title=0&byline=0&portrait=0";

            return VimeoResponsivePlayerIframeHtml.Replace("{vim_url}", url);
        }

        /// <summary>List of materials converted to simple HTML by using checkboxes.</summary>
        public string ListMaterialToHtml(IEnumerable<string> listOfMaterials, string heading, string projectID)
        {
            var sb = new StringBuilder();
            sb.Append(
                    $@"<div class='learningdiv'><h3>{heading}</h3><ul>");
            foreach (var s in listOfMaterials)
            {
                var item = @"<li><div class='materialListsDiv'>" +
                           "<input type=\"checkbox\" class='materialsListschkbox'>" +
                           "<label class='checkListLbl' for='materialsListschkbox'>" + s +
                           "</label></div></li>";
                sb.Append(item);
            }

            sb.Append("</ul></div>");
            return sb.ToString();
        }

        /// <summary>Converts project page content structure to an HTMl string.</summary>
        public string StepPageContentToHtml(IStepInformation step)
        {
            (int, int)? GetStartStop(IStepInformation step)
            {
                // A range exists only when both seconds are set; if either is missing, the URL
                // gets no #t or end part.
                if (step.animation_start_second is { } startSecond &&
                    step.animation_stop_second is { } stopSecond)
                    return (startSecond, stopSecond);
                return null;
            }

            var sb = new StringBuilder();
            foreach (var item in step.Resources)
            {
                // Only the first matching resource is embedded, because the break stops the loop;
                // a step with no match gets only the text block.
                if (item is { presentableType: StepResourcePresentableType.video,
                              subType: StepResourceSubType.vimeo,
                              content: var s } &&
                    !string.IsNullOrEmpty(s))
                {
                    var startStop = GetStartStop(step);
                    sb.AppendLine(FormVimeoVideoHtmlContent(s, startStop));
                    break;
                }
            }

            sb.Append($@"<div class='stepContentDiv'><h3>{step.Heading}</h3>{step.BodyHtml}</div>");
            return sb.ToString();
        }
    }
}
