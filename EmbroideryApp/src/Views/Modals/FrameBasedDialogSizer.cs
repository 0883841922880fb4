using System;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.Modals;

class FrameBasedDialogSizer
{
    private static Page FindPage(Element element)
    {
        // Walks up the parents until it reaches a Page, and returns null when the chain ends
        // without one. The element passed in is never checked itself.
        if (element.Parent is Page parentPage || element.Parent == null)
        {
            return element.Parent as Page;
        }
        else
        {
            return FindPage(element.Parent);
        }
    }

    // Dialog is wider than the window.
    // Dialog is smaller than 60px away from the top/bottom of the screen.
    internal void OnSizeChangedWidth(Frame frame, double maxFrameWidth)
    {
        Page page = FindPage(frame);

        if (page != null)
        {
            int minMargin = 60; // this is the minimum distance from the dialog to the top and bottom edges of the window

            // A frame margin below 60 is raised to 60, and a larger margin is kept as it is.
            var margin_up = Math.Max(frame.Margin.Top, minMargin);
            var margin_down = Math.Max(frame.Margin.Bottom, minMargin);

            double targetWidth = Math.Min(page.Width - margin_up - margin_down, maxFrameWidth);

            // The request is only set when the width differs, so an unchanged size does not
            // trigger another layout pass.
            if (frame.Width != targetWidth)
            {
                frame.WidthRequest = targetWidth;
            }
        }
    }

    // Dialog is taller than the window.
    // Dialog is smaller than 60px away from the top/bottom of the screen
    internal void OnSizeChangedHeight(Frame frame, double maxFrameHeight = 691.0)
    {
        Page page = FindPage(frame);

        if (page != null)
        {
            int minMargin = 60; // this is the minimum distance from the dialog to the top and bottom edges of the window

            var margin_up = Math.Max(frame.Margin.Top, minMargin);
            var margin_down = Math.Max(frame.Margin.Bottom, minMargin);

            // For example, a page height of 800 with margins under 60 gives 800 - 60 - 60 = 680.
            // That is below 691, so 680 is used.
            double targetHeight = page.Height - margin_up - margin_down;

            if (targetHeight > maxFrameHeight)
            {
                frame.HeightRequest = maxFrameHeight;
            }
            else
            {
                frame.HeightRequest = targetHeight;
            }
        }
    }
}
