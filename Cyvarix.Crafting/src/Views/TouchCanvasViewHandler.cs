/*
 * Bridges a SkiaSharp canvas view to a delegate that is held only weakly. Paint events record the
 * surface bounds and are passed straight through. Raw touch events are fed into a
 * TouchEventsSanitizer, whose gesture callbacks are forwarded to the delegate. Assigning
 * CanvasView unhooks any previous view and hooks the new one, which also installs those callbacks.
 * The callbacks reach the handler only through a weak reference, so a forward does nothing once
 * the handler or delegate is gone.
 */
using quasaBex.App.Shared.Canvas;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Linq;
using System.Security.Cryptography;
using Cyvarix.Crafting.Models;
using SkiaSharp;

namespace Cyvarix.Crafting.Views;
#pragma warning disable CS8603 // Possible null reference return.
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type.
#pragma warning disable CS8618 // Non-nullable field is uninitialized.

public partial class TouchCanvasViewHandler
{
    /// <summary>
    /// Starts empty and is overwritten on every paint with the surface rectangle, so it holds the
    /// size from the most recent paint.
    /// </summary>
    SKRectI _drawBounds = SKRectI.Empty;
    public SKRectI DrawBounds { get { return _drawBounds; } }

    private WeakReference<ITouchCanvasViewHandlerDelegate> DelegateRef { get; set;}
    /// <summary>
    /// Assigning null clears the reference. A non-null delegate is immediately passed the sanitizer
    /// through InitCanvasViewDrawCoordToDocument, before any touch can be forwarded to it.
    /// </summary>
    public ITouchCanvasViewHandlerDelegate Delegate { set {
        DelegateRef = value == null ? null : new WeakReference<ITouchCanvasViewHandlerDelegate>(value);
            if (DelegateRef != null && DelegateRef.TryGetTarget(out var delg8)) { 
                delg8.InitCanvasViewDrawCoordToDocument(_touchEventsSanitizer);
            }
    }}


    WeakReference<SKCanvasView> _canvasViewRef;
    /// <summary>
    /// Even a null value is wrapped in a new WeakReference, so the setter below still calls Hook.
    /// Hook then finds no target and only reinstalls the gesture callbacks.
    /// </summary>
    public SKCanvasView CanvasView { set { CanvasViewRef = new ( value); } }
    private WeakReference<SKCanvasView> CanvasViewRef {
        get { return _canvasViewRef; }
        set
        {
            // Detaches from the previous view first, so its paint and touch events stop reaching
            // this handler. Unhook also nulls the field, which the next line then overwrites.
            if (_canvasViewRef != null) 
                Unhook();
            _canvasViewRef = value;
            if (value != null)
                Hook();
        }
    }
    TouchEventsSanitizer _touchEventsSanitizer = new TouchEventsSanitizer();
    CraftingTouchState _sharedCraftingTouchState = new CraftingTouchState();

    /// <summary>
    /// Resolves both weak links on each call. If the handler or its delegate has been collected,
    /// the event is dropped without error.
    /// </summary>
    static void ApplyOnDelegate(WeakReference<TouchCanvasViewHandler> weakSelf, Action<ITouchCanvasViewHandlerDelegate> delg8Handler)
    {
        if (weakSelf != null && weakSelf.TryGetTarget(out var self) && self != null && self.DelegateRef != null && self.DelegateRef.TryGetTarget(out var delg8)) {
            delg8Handler(delg8);
        }
    }

    /// <summary>
    /// Being static, the closures capture only the sanitizer, the shared state and the weak handler
    /// reference, never the handler itself. The same CraftingTouchState goes to the release,
    /// first-move, one-finger end, tap and delta callbacks.
    /// </summary>
    static void SetupTouchEventHandlers(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState, WeakReference<TouchCanvasViewHandler> weakSelf)
    {
        tes.OnReleasedOrCancel = (tuple_abc) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnReleasedOrCancel(tes, sharedCraftingTouchState);
            });
        };

        tes.OnFirstTouchMovedEvent = (tes, tpvs_pointerTouch) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnFirstTouchMovedEvent(tes, sharedCraftingTouchState, tpvs_pointerTouch);
            });
        };

        // Pan and pinch are forwarded without the shared crafting state, unlike the one-finger and
        // release callbacks.
        tes.OnTwoFingerPan = (tes, xy) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnTwoFingerPan(tes, xy);
            });
        };

        tes.OnTwoFingerPinch = (tes, zoom, xy) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnTwoFingerPinch(tes, zoom, xy);
            });
        };

        tes.OnOneFingerEnd = (tes) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnOneFingerEnd(tes, sharedCraftingTouchState);
            });
        };

        tes.OnOneFingerTap = (sanitizer, touchPointsVector) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnOneFingerTap(sanitizer, sharedCraftingTouchState, touchPointsVector);
            });
        };

        tes.OnOneFingerDelta = (sanitizer, xDocDelta, yDocDelta, skPoint) =>
        {
            TouchCanvasViewHandler.ApplyOnDelegate(weakSelf, (delg8) =>
            {
                delg8.OnOneFingerDelta(sanitizer, sharedCraftingTouchState, xDocDelta, yDocDelta, skPoint);
            });
        };

    }

    void HookForMode()
    {
        var weakSelf = new WeakReference<TouchCanvasViewHandler>(this);
        SetupTouchEventHandlers(_touchEventsSanitizer, _sharedCraftingTouchState, weakSelf);
    }

    /// <summary>
    /// The counterpart of Unhook: follows the canvas view's paint and touch events and sets up the
    /// gesture callbacks.
    /// </summary>
    protected void Hook()
    {
        if (CanvasViewRef != null && CanvasViewRef.TryGetTarget(out var sKCanvasView))
        {
            sKCanvasView.PaintSurface += OnPaintSurface;
            sKCanvasView.Touch += OnTouch;
        }
        // Runs even when the view target is gone, so the sanitizer callbacks are installed again
        // on every hook.
        HookForMode();
    }

    protected void Unhook()
    {
        if (CanvasViewRef != null && CanvasViewRef.TryGetTarget(out var sKCanvasView))
        {
            // Deregister it from the PaintSurface event
            sKCanvasView.PaintSurface -= OnPaintSurface;
            sKCanvasView.Touch -= OnTouch;
        }

        // Only the tap and delta callbacks are cleared here. The other sanitizer callbacks stay
        // set until the next Hook replaces them.
        _touchEventsSanitizer.OnOneFingerTap            = null;
        _touchEventsSanitizer.OnOneFingerDelta          = null;
        _canvasViewRef                                  = null;

    }

    void OnTouch(object sender, SKTouchEventArgs e)
    {
        try
        {
            // Touches reach the sanitizer only while a delegate is alive; otherwise they are
            // discarded.
            if (DelegateRef != null && DelegateRef.TryGetTarget(out var delegate8))
            {
                _touchEventsSanitizer?.OnTouch(e);
            }
        }
        finally
        {
            // Placed in finally, so every touch is marked handled, even with no delegate or when
            // the sanitizer throws. SkiaSharp keeps delivering the later events of a touch only
            // when it is handled.
            e.Handled = true;
        }
    }

    void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        // Recorded before the delegate check, so DrawBounds is updated even when no delegate is
        // alive.
        _drawBounds = e.Info.Rect;
        if (DelegateRef != null && DelegateRef.TryGetTarget(out var delegate8))
        {
            delegate8.OnPaintSurface(e);
        }
    }
}
#pragma warning restore CS8603 // Possible null reference return.
#pragma warning restore CS8600 // Converting null literal or possible null value to non-nullable type.
#pragma warning restore CS8618 // Non-nullable field is uninitialized.
