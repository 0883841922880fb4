/*
 * Reports the bounds of a visual element, in pixels when asked, and the position of the mouse
 * pointer.
 */
using System.Drawing;
using Point = System.Drawing.Point;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Services;

public interface ICoordinates
{
    RectangleF GetElementCoordinates(VisualElement element, bool inPixels = false);

    Point GetMousePointerCoordinates();
}
