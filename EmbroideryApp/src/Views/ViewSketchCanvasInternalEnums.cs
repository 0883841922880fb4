namespace EmbroideryApp.Views
{
    public interface ITouchCanvasViewHandlerDelegate
    {
#if !IPHONE3
        void OnPaintSurface(SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs args);
        #endif
        void OnOneFingerTap(quasaBex.App.Shared.Canvas.TouchEventsSanitizer sanitizer, Models.CraftingTouchState sharedCraftingTouchState, quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector touchPointsVector);
        void OnOneFingerDelta(quasaBex.App.Shared.Canvas.TouchEventsSanitizer sanitizer, Models.CraftingTouchState sharedCraftingTouchState, float xDocDelta, float yDocDelta, SkiaSharp.SKPoint skPoint);
        void InitCanvasViewDrawCoordToDocument(quasaBex.App.Shared.Canvas.TouchEventsSanitizer sanitizer);
        void OnTwoFingerPan(quasaBex.App.Shared.Canvas.TouchEventsSanitizer tes, quasaBex.App.Shared.Canvas.TouchEventsSanitizer.XY xy);
        void OnTwoFingerPinch(quasaBex.App.Shared.Canvas.TouchEventsSanitizer tes, float zoom, SkiaSharp.SKPoint xy);
        void OnOneFingerEnd(quasaBex.App.Shared.Canvas.TouchEventsSanitizer tes, Models.CraftingTouchState sharedCraftingTouchState);
        void OnReleasedOrCancel(quasaBex.App.Shared.Canvas.TouchEventsSanitizer tes, Models.CraftingTouchState sharedCraftingTouchState);
        void OnFirstTouchMovedEvent(quasaBex.App.Shared.Canvas.TouchEventsSanitizer tes, Models.CraftingTouchState sharedCraftingTouchState, quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector[] touchPointsVectorArray);
    }

    // Define enum for RectSelection TouchType
    enum TouchType
    {
        rotation,
        translate,
        scale,
        rotationAxis,
        selectedOneNoMove,
        flipDoNothing,

        scrollbarHorizontal,
        scrollbarVertical,
    }
}
