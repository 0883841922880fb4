/*
 * Turns raw SkiaSharp touch events into higher-level gestures: one-finger taps and drags,
 * two-finger pans and pinches, and the end of a touch. Each gesture is reported through public
 * delegate fields. OnTouch keeps each pointer id in a dictionary and also in a list in press
 * order. It holds back single-finger moves until they pass a small distance or 220 ms. On release
 * or cancel it clears all tracking. Handled moves go to OnHandleTouchMoved, which updates the
 * stored point and a unit direction vector. It then classifies two-finger motion by the dot
 * product of the two fingers' directions. A rolling text log of at most 1000 events backs
 * LastTouchEvents.
 */
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using System;
using System.Runtime.ConstrainedExecution;
using System.Linq;

using System.Reflection.Metadata.Ecma335;
using System.Diagnostics;
using Microsoft.Maui.Devices;

namespace quasaBex.App.Shared.Canvas;

/// <summary>
/// Based on https://github.com/dotnet/maui/issues/8883
/// </summary>
public class TouchEventsSanitizer
{
    /// <summary>
    /// Decides whether a single-finger gesture has moved far enough from its press point, or lasted
    /// long enough, to count as a drag rather than a tap. Once IsSignificant becomes true, Update
    /// leaves it true for that instance.
    /// </summary>
    class SignificantMove
    {
        /// <summary>
        /// Static cache, so the threshold is computed once on first use and then shared by every
        /// instance for the rest of the process.
        /// </summary>
        static float? _significantDistance;

        static float MmForSignificant => 1.0f;

        /// <summary>
        ///     Return significant distance without taking into account the Density Average.
        /// </summary>
        static float GetSignificantDistance()
        {
            // Converts millimetres to device-independent units at 160 per inch (25.4 mm), so 1 mm
            // gives about 6.3.
            float MmToDips(float mm) => mm * 160f / 25.4f;

            if (_significantDistance != null)
                return _significantDistance.Value;

            // Scaling by display density turns the dip value into a larger number on dense
            // screens: with density 2, 1 mm becomes about 6.3 × 2 ≈ 12.6.
            float density = (float)DeviceDisplay.MainDisplayInfo.Density;
            float d;
            switch (DeviceInfo.Platform.ToString().ToLower())
            {
                case "ios":
                    d = MmToDips(MmForSignificant) * density;
                    break;
                case "android":
                    d = MmToDips(MmForSignificant) * density;
                    break;
                case "winui":
                    d = MmToDips(MmForSignificant) * density;
                    break;
                case "maccatalyst":
                    d = MmToDips(MmForSignificant) * density;
                    break;
                default:
                    d = MmToDips(MmForSignificant) * density;
                    break;
            }

            _significantDistance = d;
            return _significantDistance.Value;
        }

        DateTime InitialTime { get; set; }

        internal SKPoint Location { get; private set; }

        internal bool IsSignificant { get; private set; }

        /// <summary>
        /// Builds a fresh tracker anchored at the press point with its clock started now; the
        /// caller replaces any earlier tracker with it.
        /// </summary>
        internal static SignificantMove Reset(SKPoint point)
        {
            SignificantMove sm = new SignificantMove
            {
                Location = point,
                IsSignificant = false,
                InitialTime = DateTime.UtcNow
            };
            return sm;
        }

        internal void Update(SKPoint point)
        {
            if (IsSignificant)
                return;

            // After 220 ms the gesture counts as significant whatever its distance, so a slow
            // press-and-drag is not mistaken for a tap.
            if (DateTime.UtcNow - InitialTime > TimeSpan.FromMilliseconds(220))
            {
                IsSignificant = true;
                return;
            }

            // Measured from the anchor rather than from the previous point, so small jitter that
            // stays within the threshold never adds up.
            SKPoint v = point - Location;
            float d = v.Length;
            IsSignificant = d > GetSignificantDistance();
        }
    }

    /// <summary>
    /// Holds each tracked id's latest view point, document point and direction. _touchOrder keeps
    /// the same ids in press order, so index 0 of CollectOrderedPoints is the first finger down;
    /// forgetTouchId and the clears keep the two collections in step.
    /// </summary>
    Dictionary<long, TouchPointsVector> _touchDictionary = new Dictionary<long, TouchPointsVector>();
    /// <summary>
    /// Origin for the elapsed-seconds value written into the debug log.
    /// </summary>
    DateTime _timeZero = DateTime.Now;
    /// <summary>
    /// True until a move reaches OnHandleTouchMoved after a press, release or cancel; this makes
    /// OnFirstTouchMovedEvent fire once per gesture.
    /// </summary>
    bool _isFirstMoved = true;

    List<long> _touchOrder = new List<long>();

    /// <summary>
    /// Map View (client) Coordinates to Document/Bitmap Coordinates
    /// </summary>
    public Func<SKPoint, SKPoint> CanvasViewDrawCoordToDocument { get; set; }

    public TouchPointsVector MostRecentPressedCoordinate { get; private set; }

    /// <summary>
    /// Set by a Released that still finds other ids tracked. While it is set, moves are swallowed
    /// and a press does not start a new significance tracker. It is cleared by a later Released
    /// that finds nothing tracked, or by Cancelled.
    /// </summary>
    bool _isReleasing;

    /// <summary>
    /// Receives every tracked point in press order on the first handled move.
    /// </summary>
    public Action<TouchEventsSanitizer, TouchPointsVector[]> OnFirstTouchMovedEvent;

    /// <summary>
    /// Arguments are dx and dy in document coordinates between the previous and current point, then
    /// the new document point.
    /// </summary>
    public Action<TouchEventsSanitizer, float, float, SKPoint> OnOneFingerDelta;

    /// <summary>
    /// Arguments are the distance ratio and the pivot finger's old view point; a ratio above 1
    /// means the fingers moved apart.
    /// </summary>
    public Action<TouchEventsSanitizer, float, SKPoint> OnTwoFingerPinch;

    public Action<TouchEventsSanitizer, TouchPointsVector> OnOneFingerTap;

    /// <summary>
    /// The tuple carries the sender, the finger count from the latest press, and true for a release
    /// or false for a cancel.
    /// </summary>
    public Action<(TouchEventsSanitizer, int, bool)> OnReleasedOrCancel;

    /// <summary>
    /// Carries the shift of the two-finger midpoint, in document coordinates.
    /// </summary>
    public Action<TouchEventsSanitizer, XY> OnTwoFingerPan;

    /// <summary>
    /// Fires when a lone finger lifts after a drag rather than a tap.
    /// </summary>
    public Action<TouchEventsSanitizer> OnOneFingerEnd;

    public event EventHandler DoubleTapped;

    private void OnDoubleTapped()
    {
        DoubleTapped?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Null until a qualifying press creates it, and reset to null by Cancelled.
    /// </summary>
    SignificantMove _significantMove = null;

    /// <summary>
    /// Tracked-finger count as of the latest press. Releases do not lower it, so a two-finger
    /// gesture keeps tap and significance logic off until the next single press.
    /// </summary>
    int _maxTouches = 0;

    List<string> _recentTouchEvents = new List<string>();

    /// <summary>
    /// Once the log exceeds this many entries, the oldest entry is dropped.
    /// </summary>
    const int MaxRecentTouchEvents = 1000;

    /// <summary>
    /// Static, so the count covers events from every instance.
    /// </summary>
    static int _touchEventCounter = 0;

    /// <summary>
    /// Entry point for every touch event; it dispatches on ActionType. The local lambdas capture
    /// args and the mapped document point of this event.
    /// </summary>
    public void OnTouch(SKTouchEventArgs args)
    {
        _touchEventCounter++;
        // Without a mapping delegate, the document point falls back to (0,0); OnHandleTouchMoved
        // calls the delegate directly, so it must be set before moves arrive.
        var ptDocument = CanvasViewDrawCoordToDocument?.Invoke(args.Location) ?? new SKPoint(0, 0);
        var timeSinceClassStartInMs = (DateTime.Now - _timeZero).TotalMilliseconds;
        // Produces entries such as "t=3.25; type=Pressed; doc=10.0,20.0; id=1; tc=1; ", prefixed
        // by extraString when that is given.
        Action<string> recordTouchEvent = extraString => {
            _recentTouchEvents.Add($"{extraString}" +
                                    $"t={ShowTime()}; " +
                                $"type={args.ActionType}; " +
                                $"doc={ShowDocumentPoint()}; " +
                                $"id={args.Id}; tc={_touchDictionary.Count}; ");
            if (_recentTouchEvents.Count > MaxRecentTouchEvents)
                _recentTouchEvents.RemoveAt(0);
            string ShowTime() => (timeSinceClassStartInMs / 1000).ToString("F2");
            string ShowDocumentPoint() => ptDocument.X.ToString("F1") + "," + ptDocument.Y.ToString("F1");
        };
        Action RenderOutDebugInfo = () => {
            recordTouchEvent("");
        };
        // Removes the id from both the dictionary and the order list so they stay in step.
        Action forgetTouchId = () => {
            if (_touchDictionary.ContainsKey(args.Id))
            {
                _touchDictionary.Remove(args.Id);
            }
            if (_touchOrder.Contains(args.Id))
            {
                _touchOrder.Remove(args.Id);
            }
        };
        // Reports the stored point for this id. Moves held back by the significance gate never
        // update it, so for a tap this is the press point.
        Action OneFingerTap = () => {
            if (OnOneFingerTap != null)
            {
                if (_touchDictionary.ContainsKey(args.Id))
                {
                    OnOneFingerTap(this, _touchDictionary[args.Id]);
                }
            }
        };

        // True only for a press when nothing is tracked, or when the one tracked id is this same
        // id.
        Func<SKTouchEventArgs, bool> IsSignificantOrFirstOfManyFingerTouch = (args) => {
            if (args.ActionType != SKTouchAction.Pressed)
                return false;

            if (_touchDictionary.Count == 0)
                return true;

            if (_touchDictionary.Count == 1 && _touchDictionary.ContainsKey(args.Id))
                return true;

            return false;  // re-presed the finger id started with (or a new fingerd appeared on an already touched screen)
        };

        switch (args.ActionType)
        {
            case SKTouchAction.Entered: break;
            case SKTouchAction.Pressed:
                switch (DeviceInfo.Platform)
                {
                    // On WinUI a right-button press returns at once, changing no state.
                    case var _ when DeviceInfo.Platform.Equals(DevicePlatform.WinUI) && args.MouseButton == SKMouseButton.Right:
                        return;
                }

                // Starts a new significance tracker only for a first finger, and not while a
                // release is pending.
                if (_isReleasing == false && IsSignificantOrFirstOfManyFingerTouch(args))
                {
                    _significantMove = SignificantMove.Reset(args.Location);
                }
                // Either branch removes any old entry for this id, so a re-press restarts it at
                // the new point with an empty direction vector.
                switch (DeviceInfo.Platform)
                {
                    case var _ when DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst):
                        forgetTouchId();

                        break;
                    default:
                        forgetTouchId();
                        break;
                }

                if (_touchDictionary.ContainsKey(args.Id) == false)
                {
                    // A new id goes to the end of _touchOrder, which keeps the first finger at
                    // index 0.
                    _touchDictionary.Add(args.Id, new TouchPointsVector { ptDocument = ptDocument, ptView = args.Location });
                    _touchOrder.Add(args.Id);
                }

                MostRecentPressedCoordinate = new TouchPointsVector { ptDocument = ptDocument, ptView = args.Location };

                // For example, a second finger going down sets this to 2, which turns off the
                // single-finger gate and tap detection.
                _maxTouches = _touchDictionary.Count;  // (multi-touch chasing)
                _isFirstMoved = true;

                RenderOutDebugInfo();
                break;

            case SKTouchAction.Moved:
                // Moves from fingers left over after a partial release are logged and dropped.
                if (_isReleasing == true)
                {
                    recordTouchEvent.Invoke("eaten (release)... ");
                    return;
                }

                // Single-finger moves wait until the tracker reports significant. With no tracker
                // (null), the comparison is false and the move goes straight through.
                if (_maxTouches == 1)
                {
                    if (_significantMove?.IsSignificant == false)
                    {
                        _significantMove.Update(args.Location);
                        if (_significantMove.IsSignificant != true)
                        {
                            break;
                        }
                    }
                }

                // Drops the first move of a single touch when it reports exactly the press
                // location.
                if (_isFirstMoved && _maxTouches == 1 && _touchOrder.Count == 1 &&
                    _touchDictionary.ContainsKey(_touchOrder[0]) && args.Location == _touchDictionary[_touchOrder[0]].ptView)
                { // temporary hack to eat first singe (possibly spurious) touch
                  // see https://github.com/flutter/flutter/issues/76267#issuecomment-884696853 
                    recordTouchEvent.Invoke("eaten... ");
                    return;
                }
                OnHandleTouchMoved(args);
                RenderOutDebugInfo();
                break;

            // Tells listeners with false, ignores their exceptions, then resets all tracking
            // state.
            case SKTouchAction.Cancelled:
                try
                {
                    OnReleasedOrCancel?.Invoke((this, _maxTouches, false));
                }
                catch (Exception)
                {
                }

                _significantMove = null;
                _touchDictionary.Clear();
                _touchOrder.Clear();
                _isFirstMoved = true;
                _isReleasing = false;
                RenderOutDebugInfo();
                break;

            case SKTouchAction.Released:
                try
                {
                    bool wasTap = false;
                    // A single finger whose tracker never became significant is a tap.
                    if (_maxTouches == 1 && _touchDictionary.Count == 1)
                    {
                        if (_significantMove?.IsSignificant == false)
                        {
                            OneFingerTap();
                            wasTap = true;
                        }
                    }

                    // Also a tap when no move was handled since the press, for example when no
                    // tracker was created because a release was pending.
                    if (_isFirstMoved && _maxTouches == 1 && _touchDictionary.Count == 1 && wasTap == false)
                    {
                        OneFingerTap();
                        wasTap = true;
                    }

                    // Otherwise a lone finger that dragged reports the end of its drag.
                    if (!wasTap && _maxTouches == 1 && _touchDictionary.Count == 1)
                    {
                        OnOneFingerEnd?.Invoke(this);
                    }

                }
                catch (Exception)
                {
                }
                forgetTouchId();
                _isFirstMoved = true;

                // If other fingers are still down, enter releasing mode. All ids are cleared just
                // below, so those fingers are no longer tracked and their moves are dropped until
                // their own release. Example: lift one finger of a pinch, and the other finger's
                // moves are eaten until it lifts too.
                _isReleasing = (_touchDictionary.Count > 0);

                OnReleasedOrCancel?.Invoke((this, _maxTouches, true));
                RenderOutDebugInfo();
                if (_touchDictionary?.Count > 0)
                {
                    _touchDictionary.Clear();
                    _touchOrder.Clear();
                }
                break;

            case SKTouchAction.WheelChanged:
                RenderOutDebugInfo();
                break;

            case SKTouchAction.Exited:
                RenderOutDebugInfo();
                break;

        }
    }
    /// <summary>
    /// Ignores ids that are no longer tracked. It snapshots the old points before updating, so each
    /// gesture compares the previous positions with the current ones.
    /// </summary>
    private void OnHandleTouchMoved(SKTouchEventArgs args)
    {
        if (_touchDictionary.ContainsKey(args.Id) == false)
        {
            return;
        }

        var ptDocument = CanvasViewDrawCoordToDocument(args.Location);
        TouchPointsVector[] oldPoints = CollectOrderedPoints();

        // Direction is normalised. A move of (3,4) has length 5 and becomes (0.6,0.8). Moves
        // shorter than 0.0001 keep the previous direction and avoid dividing by zero.
        var vtView = (args.Location - _touchDictionary[args.Id].ptView);
        double viewVectorLengthInPixels = Math.Sqrt(vtView.X * vtView.X + vtView.Y * vtView.Y);
        var coord = _touchDictionary[args.Id];
        coord.ptDocument = ptDocument;
        coord.ptView = args.Location;
        if (viewVectorLengthInPixels > 0.0001)
        {
            coord.viewVector = new SKPoint
            {
                X = (float)(vtView.X / viewVectorLengthInPixels),
                Y = (float)(vtView.Y / viewVectorLengthInPixels)
            };
        }
        // TouchPointsVector is a struct, so the changed copy must be written back.
        _touchDictionary[args.Id] = coord;



        // With two fingers, the first handled move only fires the first-move event and is not used
        // for pan or pinch.
        if (_isFirstMoved)
        {
            if (OnFirstTouchMovedEvent != null)
            {
                OnFirstTouchMovedEvent(this, CollectOrderedPoints());
            }
            _isFirstMoved = false;
            if (_touchDictionary.Count == 2)
            {
                return;
            }
        }



        if (_touchDictionary.Count == 1)
        {
            if (OnOneFingerDelta != null)
            {
                // Both view points are mapped to document space before subtracting, so the delta
                // follows the current view mapping.
                TouchPointsVector[] newPoints = CollectOrderedPoints();
                SKPoint oldSkp = oldPoints[0].ptView;
                SKPoint newSkp = newPoints[0].ptView;
                oldSkp = CanvasViewDrawCoordToDocument(oldSkp);
                newSkp = CanvasViewDrawCoordToDocument(newSkp);
                OnOneFingerDelta(this, newSkp.X - oldSkp.X, newSkp.Y - oldSkp.Y, newSkp);
            }
        }
        else if (_touchDictionary.Count == 2)
        {
            // Null while either finger has not moved yet, since its direction is still empty; no
            // gesture is reported then.
            var discriminator = CalculateTwoFingerDiscriminator(CollectOrderedPoints());
            if (discriminator is null)
            {
                return;
            }
            TouchPointsVector[] newPoints = CollectOrderedPoints();

            switch (discriminator)
            {
                case TwoFingerDiscriminator.pan:
                    PerformPan(oldPoints, newPoints);
                    break;
                case TwoFingerDiscriminator.pinch:
                    PerformPinch(args, ptDocument, oldPoints, newPoints);
                    break;
                // The ambiguous case reports both a pinch and a pan for the same move.
                case TwoFingerDiscriminator.between_pinch_pan:
                    PerformPinch(args, ptDocument, oldPoints, newPoints);
                    PerformPan(oldPoints, newPoints);
                    break;
            }
        }
    }

    /// <summary>
    /// Treats the finger in this event as the mover and the other as the pivot. The ratio is the
    /// new distance from the pivot divided by the old one. For example, pivot (0,0) and mover from
    /// (100,0) to (120,0) give a ratio of 1.2.
    /// </summary>
    private void PerformPinch(SKTouchEventArgs args, SKPoint ptDocument, TouchPointsVector[] oldPoints, TouchPointsVector[] newPoints)
    {
        // If the mover pressed first, it is index 0 and the pivot is index 1; otherwise the other
        // way round.
        int fix0Index = (_touchOrder.ToArray()[0] == args.Id) ? 1 : 0;
        int panIndex = (_touchOrder.ToArray()[0] == args.Id) ? 0 : 1;

        SKPoint fix0old = oldPoints[fix0Index].ptView;
        SKPoint panOld = oldPoints[panIndex].ptView;
        SKPoint panNew = newPoints[panIndex].ptView;
        var v0 = panOld - fix0old;
        var v1 = (panNew - fix0old);
        var ratio = v1.Length / v0.Length;


        OnTwoFingerPinch?.Invoke(this, ratio, fix0old);
    }

    /// <summary>
    /// Reports how far the midpoint of the two fingers moved. For example, fingers from
    /// (0,0),(100,0) to (10,0),(110,0) move the midpoint from (50,0) to (60,0) in view space,
    /// before mapping.
    /// </summary>
    private void PerformPan(TouchPointsVector[] oldPoints, TouchPointsVector[] newPoints)
    {
        SKPoint Midpoint(SKPoint m, SKPoint n) => new SKPoint((m.X / 2) + (n.X / 2), (m.Y / 2) + (n.Y / 2));
        SKPoint oldSkp = Midpoint(oldPoints[0].ptView, oldPoints[1].ptView);
        SKPoint newSkp = Midpoint(newPoints[0].ptView, newPoints[1].ptView);
        oldSkp = CanvasViewDrawCoordToDocument(oldSkp);
        newSkp = CanvasViewDrawCoordToDocument(newSkp);
        float X = newSkp.X - oldSkp.X;
        float Y = newSkp.Y - oldSkp.Y;

        OnTwoFingerPan?.Invoke(this, new XY { X = X, Y = Y });
    }

    /// <summary>
    /// Returns the points in press order, one for each id in _touchOrder, which relies on every
    /// listed id being in the dictionary.
    /// </summary>
    TouchPointsVector[] CollectOrderedPoints()
    {
        List<TouchPointsVector> list = new List<TouchPointsVector>();

        foreach (long id in _touchOrder)
            list.Add(_touchDictionary[id]);

        return list.ToArray();
    }

    /// <summary>
    /// The dot product of two unit vectors is the cosine of the angle between them. Below -0.866
    /// the fingers move roughly opposite each other, which is a pinch; above 0.866 they move
    /// roughly together, which is a pan. For example, (1,0) and (-1,0) give -1, a pinch.
    /// </summary>
    private static TwoFingerDiscriminator? CalculateTwoFingerDiscriminator(TouchPointsVector[] pts)
    {
        if (pts[0].viewVector != SKPoint.Empty && pts[1].viewVector != SKPoint.Empty)
        {
            var v0 = pts[0].viewVector;
            var v1 = pts[1].viewVector;
            var dotProduct = v0.X * v1.X + v0.Y * v1.Y;
            if (dotProduct < -0.866f) // about 30 degrees (180/6 or 3.14/6 radians)
            {
                return TwoFingerDiscriminator.pinch;
            }

            if (dotProduct > 0.866f) // about 30 degrees
            {
                return TwoFingerDiscriminator.pan;
            }

            // We don't actually know yet if it's a Pan or a Pinch
            // Use length of the two vectors (successive touch points presumably close together if a pan)
            if (v0.Length < 0.9f || v1.Length < 0.9f)
            {
                return TwoFingerDiscriminator.pinch;
            }

            return TwoFingerDiscriminator.between_pinch_pan;
        }
        return null;
    }

    enum TwoFingerDiscriminator { between_pinch_pan, pinch, pan };

    // Debug help
    public string LastTouchEvents(int v)
    {
        // Returns the last v entries, oldest first and joined by newlines; a v above the count
        // returns every entry.
        return string.Join("\n", _recentTouchEvents.Reverse<string>().Take(v).Reverse<string>());
    }

    /// <summary>
    /// One finger's latest view point, its unit direction of the last non-tiny move, and its
    /// document point. The direction is SKPoint.Empty until the first such move.
    /// </summary>
    public struct TouchPointsVector
    {
        public SKPoint ptView;
        public SKPoint viewVector;
        public SKPoint ptDocument;
    }

    /// <summary>
    /// Carries the document-space pan offset.
    /// </summary>
    public struct XY
    {
        public float X;

        public float Y;
    }
}
