using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using CoreGraphics;
using EmbroideryApp.Services;
using System;

namespace EmbroideryApp.macOs.Services
{
    public class CoordinatesFetcher : ICoordinates
    {
        /// <summary>
        /// Returns the element's screen rectangle, scaled by the main screen's backing factor when
        /// inPixels is true; a null element or any error gives an empty rectangle.
        /// </summary>
        public System.Drawing.RectangleF GetElementCoordinates(VisualElement element, bool inPixels = true)
        {
            try
            {
                if (element != null)
                {
                    NSView el = Platform.GetRenderer(element).NativeView;
                    // Scaling uses the main screen, not the screen the window is on, e.g. a 2.0
                    // factor turns (10,20,100,30) into (20,40,200,60).
                    nfloat scaleFactor = inPixels ? NSScreen.MainScreen.BackingScaleFactor : 1;

                    // Get the position of the main window on the screen
                    CGPoint winLocation = NSApplication.SharedApplication.MainWindow.ConvertBaseToScreen(CGPoint.Empty);
                    // Converting to a null view gives window coordinates, which the window origin
                    // then shifts to screen coordinates.
                    CGRect abs = el.ConvertRectToView(el.Bounds, null);

                    // Adjust the x and y coordinates by adding the window's position
                    // Also, round the values to nearest int value.
                    float x = (float)Math.Round(((abs.X + winLocation.X) * scaleFactor));
                    float y = (float)Math.Round(((abs.Y + winLocation.Y) * scaleFactor));
                    float w = (float)Math.Round((abs.Width * scaleFactor));
                    float h = (float)Math.Round((abs.Height * scaleFactor));

                    return new System.Drawing.RectangleF(x, y, w, h);
                }
                else
                {
                    return new System.Drawing.RectangleF(0, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GetElementCoordinates failed {ex.Message}");
                return new System.Drawing.RectangleF(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns the pointer relative to the main screen; Y is the absolute difference from the
        /// screen origin, not flipped against the screen height.
        /// </summary>
        public System.Drawing.Point GetMousePointerCoordinates()
        {
            try
            {
                // Get the current mouse location
                CGPoint mouseLocation = NSEvent.CurrentMouseLocation;

                // Get the origin of the main screen
                CGPoint screenOrigin = NSScreen.MainScreen.Frame.Location;

                // Adjust the mouse location relative to the main screen
                CGPoint adjustedLocation = new CGPoint(
                    mouseLocation.X - screenOrigin.X,
                    Math.Abs(screenOrigin.Y - mouseLocation.Y)
                );

                // Casting to int truncates toward zero rather than rounding.
                return new System.Drawing.Point((int)adjustedLocation.X, (int)adjustedLocation.Y);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GetMousePointerCoordinates failed {ex.Message}");
                return new System.Drawing.Point(0, 0);
            }
        }
    }
}
