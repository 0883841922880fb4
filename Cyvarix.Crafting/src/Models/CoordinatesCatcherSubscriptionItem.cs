/*
 * Pairs an integer pointer location with the gesture status reported alongside it.
 */
using Microsoft.Maui;
using System.Drawing;

namespace Cyvarix.Crafting.Models;

public class CoordinatesCatcherSubscriptionItem
{
    public System.Drawing.Point PointerLocation { get; set; }
    public GestureStatus GestureType { get; set; }
}
