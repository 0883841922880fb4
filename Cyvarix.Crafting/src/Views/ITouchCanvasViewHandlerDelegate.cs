/*
 * Callback contract that a touch canvas handler calls into for paint requests and for gestures
 * reported through a TouchEventsSanitizer: one-finger tap, delta, end, and first move, two-finger
 * pan and pinch, and release or cancel. The tap, delta, end, first-move and release callbacks also
 * take the shared CraftingTouchState. Delta callbacks receive their movement as document-space X
 * and Y deltas together with a point.
 */
using Cyvarix.Crafting.Models;
using quasaBex.App.Shared.Canvas;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace Cyvarix.Crafting.Views
{
    public interface ITouchCanvasViewHandlerDelegate
    {
        void OnPaintSurface(SKPaintSurfaceEventArgs args);

        void OnOneFingerTap(TouchEventsSanitizer sanitizer, CraftingTouchState sharedCraftingTouchState, TouchEventsSanitizer.TouchPointsVector touchPointsVector);

        void OnOneFingerDelta(TouchEventsSanitizer sanitizer, CraftingTouchState sharedCraftingTouchState, float xDocDelta, float yDocDelta, SKPoint skPoint);

        void InitCanvasViewDrawCoordToDocument(TouchEventsSanitizer sanitizer);

        void OnTwoFingerPan(TouchEventsSanitizer tes, TouchEventsSanitizer.XY xy);

        void OnTwoFingerPinch(TouchEventsSanitizer tes, float zoom, SKPoint xy);

        void OnOneFingerEnd(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState);

        void OnReleasedOrCancel(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState);

        void OnFirstTouchMovedEvent(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState, TouchEventsSanitizer.TouchPointsVector[] touchPointsVectorArray);
    }
}
