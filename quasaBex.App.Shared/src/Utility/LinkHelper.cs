/*
 * Turns plain text into a FormattedString in which each http or https URL becomes an underlined,
 * tappable span, while the text around it stays in plain spans, so a Label can show clickable
 * links.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace quasaBex.App.Shared.Utility
{
    public static class LinkHelper
    {
        /// <summary>
        /// A match runs from the scheme to the next whitespace, so trailing punctuation such as a
        /// period stays part of the link.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"(http[s]?://[^\s]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static FormattedString ConvertTextWithLinks(string input, Action<string> onLinkTapped)
        {
            var formattedString = new FormattedString();

            if (string.IsNullOrEmpty(input))
                return formattedString;

            int lastIndex = 0;

            foreach (Match match in UrlRegex.Matches(input))
            {
                if (match.Index > lastIndex)
                {
                    formattedString.Spans.Add(new Span
                    {
                        Text = input.Substring(lastIndex, match.Index - lastIndex)
                    });
                }

                var url = match.Value.TrimEnd('>');

                var linkSpan = new Span
                {
                    Text = match.Value,
                    TextColor = Colors.LightSteelBlue,
                    TextDecorations = TextDecorations.Underline
                };

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (s, e) => onLinkTapped?.Invoke(url);

                linkSpan.GestureRecognizers.Add(tapGesture);
                formattedString.Spans.Add(linkSpan);

                lastIndex = match.Index + match.Length;
            }

            if (lastIndex < input.Length)
            {
                formattedString.Spans.Add(new Span
                {
                    Text = input.Substring(lastIndex)
                });
            }

            return formattedString;
        }

    }
}
