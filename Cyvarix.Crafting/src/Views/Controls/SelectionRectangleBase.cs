/*
 * Builds, draws and hit-tests the on-canvas selection frame for a design: its outline, corner
 * scale handles, a rotation handle, a rotation-axis marker, two flip buttons and an optional
 * measurement box. Every geometry method reads the delegate's OriginalRect, Matrix, rotation and
 * flags afresh on each call, so the frame always follows the current transform. Each part
 * generator yields one ForHitting path and then its visible layers. Paint draws only the visible
 * layers via VisiblePaths, while the Hit* methods keep only the ForHitting ones. Handle sizes come
 * from _1dipInDocUnits, which Paint sets, so hit tests use the scale from the last paint.
 */
using Cyvarix.Crafting.Embroidery;
using Cyvarix.Crafting.Views.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using SkiaSharp;

namespace Cyvarix.Crafting.Views.Controls
{
    /// <summary>
    /// Besides drawing, exposes size and percentage readouts and helpers that turn a requested
    /// width, height or percentage into scale factors relative to the delegate's current ScaleX and
    /// ScaleY.
    /// </summary>
    public class SelectionRectangleBase: ISelectionRectangle
    {
        /// <summary>
        /// Document units per dip. Every handle size, gap and stroke width is a multiple of it. It
        /// is only assigned at the start of Paint, so before the first Paint it is 0 and all handle
        /// geometry collapses to zero size.
        /// </summary>
        private float _1dipInDocUnits;

        /// <summary>
        /// These three flags are static, so they are shared by every selection rectangle. The
        /// instance methods updateSelectionRectangleStatus, updateSelectionRectangleStatusBox and
        /// UpdateIsMatric write them for all instances at once.
        /// </summary>
        public static bool ShowMeasurement;
        public static bool ShowMeasurementBox;
        public static bool IsMetric;

        /// <summary>
        /// Records whether RotationAxisPoint was ever assigned. While undefined, the axis follows
        /// the selection centre.
        /// </summary>
        enum RotationAxisEnum
        {
            undefined, defined
        }

        /// <summary>
        /// One drawable or hittable shape. The same SKPath can appear in several entries, each with
        /// a different DrawStyle, to layer a white underlay beneath a black or red stroke.
        /// </summary>
        struct Path
        {
            /// <summary>
            /// ForHitting entries are never painted: Paint's switch has no case for them and
            /// VisiblePaths filters them out. The suffix gives the stroke width in dips used by the
            /// matching paint in Paint.
            /// </summary>
            public enum EDrawStyle
            {
                ForHitting, WhiteBackground, WhiteBackgroundStroke4dps, WhiteStroke4dps, BlackStroke2dps, BlackFillStroke2dps,
                SolidBoundsLine2dps, DashedBoundsLine2dps,
                RedStroke2dps,
            }

            /// <summary>
            /// Set only for corner handles, so HitCornerTest can report which corner was hit. It is
            /// null for every other path.
            /// </summary>
            public PathHandleType? Type;
            public EDrawStyle DrawStyle;
            public SKPath SKPath;
        }


        /// <summary>
        /// Yields three rotated squares per corner, centred on the transformed corner point: a
        /// 36-dip hit square, an 18-dip white fill and a 14-dip outline. The squares are turned by
        /// the selection's rotation so they stay aligned with the rotated frame.
        /// </summary>
        private IEnumerable<Path> CornerPaths()
        {
            // Sizes are computed in document units so handles keep a constant on-screen size at
            // any zoom. For example, with 1 dip = 0.5 units the hit square is 18 units wide.
            var _36dps = _1dipInDocUnits * 36; var _18dps = _1dipInDocUnits * 18; var _14dps = _1dipInDocUnits * 14;

            var rotationInRadians = Delegate.RotationInRadians;
            var originalRect = Delegate.OriginalRect;
            var matrix = Delegate.Matrix;

            // The rectangle's corners are mapped through the delegate matrix, so they already
            // include scale, rotation, flip and translation.
            var pt_LT = matrix.MapPoint(new SKPoint(originalRect.Left, originalRect.Top));
            var pt_RT = matrix.MapPoint(new SKPoint(originalRect.Right, originalRect.Top));
            var pt_LB = matrix.MapPoint(new SKPoint(originalRect.Left, originalRect.Bottom));
            var pt_RB = matrix.MapPoint(new SKPoint(originalRect.Right, originalRect.Bottom));

            //instead of returning all of them, only return the right bottom one in the case the very small rectangle
            //where all corners are crowded into a small place
            foreach (var (pt, type) in HasMultipleCorners? new[] { (pt_LT, PathHandleType.scaleLeftTop), (pt_RT, PathHandleType.scaleRightTop),
                (pt_LB,PathHandleType.scaleLeftBottom),
                (pt_RB, PathHandleType.scaleRightBottom),
            }: new [] {(pt_RB, PathHandleType.scaleRightBottom), })
            {
                // Order matters to painting: the white square is filled before the smaller outline
                // is stroked over it. HitCornerTest relies on ForHitting being the first entry of
                // each triple.
                yield return new Path
                {
                    SKPath = CreateRotatedSquarePath(pt, _36dps, rotationInRadians),
                    Type = type,
                    DrawStyle = Path.EDrawStyle.ForHitting,
                };
                yield return new Path
                {
                    SKPath = CreateRotatedSquarePath(pt, _18dps, rotationInRadians),
                    Type = type,
                    DrawStyle = Path.EDrawStyle.WhiteBackground,
                };
                // IsRedCorners switches only the outline colour; size and hit area stay the same.
                yield return new Path
                {
                    SKPath = CreateRotatedSquarePath(pt, _14dps, rotationInRadians),
                    Type = type,
                    DrawStyle = Delegate.IsRedCorners? Path.EDrawStyle.RedStroke2dps: Path.EDrawStyle.BlackStroke2dps,
                };
            }
        }
        /// <summary>
        /// Yields the transformed outline of the selection: one hit path, a 4-dip white stroke as
        /// an underlay, and a 2-dip solid or dashed line on top.
        /// </summary>
        private IEnumerable<Path> BoundsPaths()
        {
            var dottedEdge = Delegate.Properties.HasFlag(SelectionRectangleBaseProperties.DottedEdge);

            var originalRect = Delegate.OriginalRect;
            var matrix = Delegate.Matrix;

            // AddRect followed by Transform turns the axis-aligned rect into the rotated, scaled
            // quadrilateral the user sees. Appending the rect and then transforming it as a whole
            // keeps all four edges consistent.
            SKPath path = new SKPath();
            path.AddRect(originalRect);
            path.Transform(matrix);

            // All three entries share the same SKPath instance, so mutating one would change the
            // others.
            yield return new Path
            {
                SKPath = path,
                DrawStyle = Path.EDrawStyle.ForHitting,
            };
            yield return new Path
            {
                SKPath = path,
                DrawStyle = Path.EDrawStyle.WhiteStroke4dps,
            };

            // With the DottedEdge flag the top line is drawn with the dashed paint (12 dips on, 8
            // off); otherwise it uses the solid line paint. Both take the red or black stroke
            // colour chosen in Paint.
            if (dottedEdge)
            {
                yield return new Path
                {
                    SKPath = path,
                    DrawStyle = Path.EDrawStyle.DashedBoundsLine2dps,
                };
            }
            else
            {
                yield return new Path
                {
                    SKPath = path,
                    DrawStyle = Path.EDrawStyle.SolidBoundsLine2dps,
                };
            }
        }
        /// <summary>
        /// Draws a cross with a small circle at the rotation axis. It yields nothing when
        /// RotationAxis returns null, that is when the selection is below the flip-size threshold,
        /// so the axis can then neither be seen nor hit.
        /// </summary>
        private IEnumerable<Path> RotationAxisPaths()
        {
            var axis = RotationAxis();
            if (axis is not null)
            {
                // Circle radius is 7 dips. The cross arms and the hit square extend 12 dips on
                // each side of the axis point, giving a 24-dip square hit area.
                var circleRadius = _1dipInDocUnits * 7;
                var _18dipsInDoc = _1dipInDocUnits * 12;

                var pt = axis!.Value;

                SKPath path1 = new SKPath();
                // The hit square is not rotated, unlike the corner handles, because the marker
                // looks the same at any angle.
                path1.AddRect(new SKRect(pt.X - _18dipsInDoc, pt.Y - _18dipsInDoc, pt.X + _18dipsInDoc, pt.Y + _18dipsInDoc), SKPathDirection.Clockwise);
                yield return new Path
                {
                    SKPath = path1,
                    DrawStyle = Path.EDrawStyle.ForHitting,
                };

                // The circle is drawn white with a 4-dip fill-and-stroke first, then the cross
                // with a white 4-dip stroke, and both again in black at 2 dips on top.
                SKPath pathCircle = new SKPath();
                pathCircle.AddCircle(pt.X, pt.Y, circleRadius);

                SKPath pathCross = new SKPath();
                pathCross.MoveTo(pt.X - _18dipsInDoc, pt.Y);
                pathCross.LineTo(pt.X + _18dipsInDoc, pt.Y);
                pathCross.MoveTo(pt.X, pt.Y - _18dipsInDoc);
                pathCross.LineTo(pt.X, pt.Y + _18dipsInDoc);

                yield return new Path
                {
                    SKPath = pathCircle,
                    DrawStyle = Path.EDrawStyle.WhiteBackgroundStroke4dps,
                };
                yield return new Path
                {
                    SKPath = pathCross,
                    DrawStyle = Path.EDrawStyle.WhiteStroke4dps,
                };

                yield return new Path
                {
                    SKPath = pathCircle,
                    DrawStyle = Path.EDrawStyle.BlackStroke2dps,
                };
                yield return new Path
                {
                    SKPath = pathCross,
                    DrawStyle = Path.EDrawStyle.BlackStroke2dps,
                };
            }
        }
        /// <summary>
        /// Builds the rotation handle: a short stem from the middle of the top edge, a small circle
        /// beyond it, and a 36-dip hit square around the circle, all turned with the selection's
        /// rotation.
        /// </summary>
        private IEnumerable<Path> RotationHandlePaths()
        {
            var originalRect = Delegate.OriginalRect;
            var matrix = Delegate.Matrix;

            // When the selection is vertically flipped, the original bottom edge maps to the
            // visual top. The handle is therefore anchored on the bottom-middle point so it stays
            // on the visual top.
            var pt = Delegate.IsVerticalFlipped? matrix.MapPoint(new SKPoint((originalRect.Left + originalRect.Right) / 2, originalRect.Bottom)): matrix.MapPoint(new SKPoint((originalRect.Left + originalRect.Right) / 2, originalRect.Top));

            // Rotation about the origin, used only to turn the unit "up" vector (0, -1) into the
            // rotated stem direction.
            SKMatrix matrixRotate = SKMatrix.CreateRotation(Delegate.RotationInRadians);

            var circleRadius = _1dipInDocUnits * 7;

            // The stem is 26 dips long and the circle centre sits 35 dips from the anchor. With a
            // 7-dip radius this leaves a 2-dip gap between the stem end and the circle.
            var gap1 = _1dipInDocUnits * 26;
            var gapToCircleOrigin = _1dipInDocUnits * 35;

            var _36dps = _1dipInDocUnits * 36;
            // Offsets the hit square so its centre lands on the circle centre. With 36 dips: gap2
            // = 35 - 18 = 17, so the square spans 17 to 53 dips above the anchor, centred at 35.
            var gap2 = gapToCircleOrigin - _36dps / 2;

            SKPoint[] pts =
            [
                pt + new SKPoint(_36dps / 2, - _36dps - gap2),
                pt + new SKPoint(_36dps / 2, - gap2),
                pt + new SKPoint(- _36dps / 2, - gap2),
                pt + new SKPoint(- _36dps / 2, - _36dps - gap2),
            ];

            // Translate to the anchor, rotate, then translate back. This rotates the hit square
            // about the anchor point rather than about the document origin.
            SKMatrix matrix5 = SKMatrix.Identity
                .PostConcat(SKMatrix.CreateTranslation(-pt.X, -pt.Y))
                .PostConcat(SKMatrix.CreateRotation(Delegate.RotationInRadians))
                .PostConcat(SKMatrix.CreateTranslation(pt.X, pt.Y));

            pts = matrix5.MapPoints(pts);

            SKPath path1 = new SKPath();
            path1.AddPoly(pts, true);
            yield return new Path
            {
                SKPath = path1,
                DrawStyle = Path.EDrawStyle.ForHitting,
            };

            // Scaling the rotated unit vector by gap1 gives the stem's end offset. For example, at
            // rotation 0 it is (0, -26 dips), straight up in y-down canvas coordinates.
            var pt1 = new SKPoint(0, -1);
            pt1 = matrixRotate.MapPoint(pt1);
            pt1.X *= gap1;
            pt1.Y *= gap1;

            var pt2 = new SKPoint(0, -1);
            pt2 = matrixRotate.MapPoint(pt2);
            pt2.X *= gapToCircleOrigin;
            pt2.Y *= gapToCircleOrigin;

            // Close on a two-point subpath only returns to the start point, so the stroke is just
            // the stem line.
            SKPath path = new SKPath();
            path.MoveTo(pt);
            path.LineTo(pt + pt1);
            path.Close();

            // Added to the same path as the stem, so both are drawn with one white underlay and
            // one black stroke.
            path.AddCircle(pt.X + pt2.X, pt.Y + pt2.Y, circleRadius);
            yield return new Path
            {
                SKPath = path,
                DrawStyle = Path.EDrawStyle.WhiteBackgroundStroke4dps,
            };
            yield return new Path
            {
                SKPath = path,
                DrawStyle = Path.EDrawStyle.BlackStroke2dps,
            };
        }

        /// <summary>
        /// Triangle vertices in units of 36 dips relative to the flip button's centre. The left
        /// triangle lies at negative x and its mirror at positive x; ToTrianglePoint scales and
        /// offsets them.
        /// </summary>
        private IEnumerable<SKPoint> FlipHorizontalLeftTriangleCoordinates()
        {
            yield return new SKPoint(-0.08000001f, -0.34f);
            yield return new SKPoint(-0.34f, +0.30f);
            yield return new SKPoint(-0.08000001f, +0.30f);
        }
        private IEnumerable<SKPoint> FlipHorizontalRightTriangleCoordinates()
        {
            yield return new SKPoint(+0.07999998f, -0.34f);
            yield return new SKPoint(+0.33999997f, +0.30f);
            yield return new SKPoint(+0.07999998f, +0.30f);
        }

        /// <summary>
        /// Horizontal flip button at the middle of the right edge: two mirrored triangles and a
        /// 36-dip hit square, rotated with the selection. It yields nothing unless the selection
        /// passes BigEnoughForFlips and the Flippable flag is set.
        /// </summary>
        private IEnumerable<Path> FlipHorizontal()
        {
            if (BigEnoughForFlips && Delegate.Properties.HasFlag(SelectionRectangleBaseProperties.Flippable))
            {
                var rotationInRadians = Delegate.RotationInRadians;
                // When horizontally flipped, the original left edge is on the visual right, so the
                // button is anchored there to stay on the visual right side.
                var pt = Delegate.IsHorizontalFlipped ? Delegate.Matrix.MapPoint(new SKPoint(Delegate.OriginalRect.Left, (Delegate.OriginalRect.Top + Delegate.OriginalRect.Bottom) / 2))
                    : Delegate.Matrix.MapPoint(new SKPoint(Delegate.OriginalRect.Right, (Delegate.OriginalRect.Top + Delegate.OriginalRect.Bottom) / 2));
                var _36dps = _1dipInDocUnits * 36;

                // Rotation about the button centre, shared by the triangles and the hit square so
                // the icon turns with the frame.
                SKMatrix matrix2 = SKMatrix.Identity
                    .PostConcat(SKMatrix.CreateTranslation(-pt.X, -pt.Y))
                    .PostConcat(SKMatrix.CreateRotation(rotationInRadians))
                    .PostConcat(SKMatrix.CreateTranslation(pt.X, pt.Y));

                // Maps a unit-relative vertex to document space: scaled by 36 dips, then offset by
                // the button centre. For example, (-0.34, 0.30) with 1 dip = 1 unit becomes pt +
                // (-12.24, 10.8).
                SKPoint ToTrianglePoint(SKPoint pt2)
                {
                    return new SKPoint(pt2.X * _36dps + pt.X, pt2.Y * _36dps + pt.Y);
                }

                // The rotationInRadians2 parameter is not read; the rotation comes from the
                // captured matrix2.
                SKPath HitSquarePath(SKPoint pt2, float widthHeight, float rotationInRadians2)
                {
                    SKPath path = new SKPath();
                    var rt = new SKRect(pt2.X - (widthHeight) / 2, pt2.Y - (widthHeight) / 2, pt2.X + (widthHeight) / 2, pt2.Y + (widthHeight) / 2);
                    path.AddRect(rt, SKPathDirection.Clockwise);

                    path.Transform(matrix2);
                    return path;
                }

                var ptsL = FlipHorizontalLeftTriangleCoordinates().Select(ToTrianglePoint).ToArray();
                var ptsR = FlipHorizontalRightTriangleCoordinates().Select(ToTrianglePoint).ToArray();

                SKPath pathL = new SKPath(); 
                pathL.AddPoly(ptsL, true);
                pathL.Transform(matrix2);

                SKPath pathR = new SKPath(); 
                pathR.AddPoly(ptsR, true);
                pathR.Transform(matrix2);

                // The hit entry comes first; HitFlipHorizontal only reads ForHitting entries.
                yield return new Path
                {
                    DrawStyle = Path.EDrawStyle.ForHitting,
                    SKPath = HitSquarePath(pt, _36dps, Delegate.RotationInRadians),
                };
                // Both triangles get a white underlay first. Then the left one is filled black and
                // the right one only outlined, so the pair reads as original and mirror.
                yield return new Path
                {
                    SKPath = pathL,
                    DrawStyle = Path.EDrawStyle.WhiteBackgroundStroke4dps,
                };
                yield return new Path
                {
                    SKPath = pathR,
                    DrawStyle = Path.EDrawStyle.WhiteBackgroundStroke4dps,
                };
                yield return new Path
                {
                    SKPath = pathL,
                    DrawStyle = Path.EDrawStyle.BlackFillStroke2dps,
                };
                yield return new Path
                {
                    SKPath = pathR,
                    DrawStyle = Path.EDrawStyle.BlackStroke2dps,
                };
            }
        }
        /// <summary>
        /// Vertical flip button at the middle of the bottom edge, built from the horizontal
        /// triangles turned a quarter turn. It has the same size and flag conditions as
        /// FlipHorizontal.
        /// </summary>
        private IEnumerable<Path> FlipVertical()
        {
            if (BigEnoughForFlips && Delegate.Properties.HasFlag(SelectionRectangleBaseProperties.Flippable))
            {
                var rotationInRadians = Delegate.RotationInRadians;
                // When vertically flipped, the original top edge is on the visual bottom, so the
                // button is anchored there.
                var pt = Delegate.IsVerticalFlipped ? Delegate.Matrix.MapPoint(new SKPoint((Delegate.OriginalRect.Left + Delegate.OriginalRect.Right) / 2, Delegate.OriginalRect.Top))
                    : Delegate.Matrix.MapPoint(new SKPoint((Delegate.OriginalRect.Left + Delegate.OriginalRect.Right) / 2, Delegate.OriginalRect.Bottom));
                var _36dps = _1dipInDocUnits * 36;

                SKMatrix matrix2 = SKMatrix.Identity
                    .PostConcat(SKMatrix.CreateTranslation(-pt.X, -pt.Y))
                    .PostConcat(SKMatrix.CreateRotation(rotationInRadians))
                    .PostConcat(SKMatrix.CreateTranslation(pt.X, pt.Y));

                SKPath HitSquarePath(SKPoint pt2, float widthHeight, float rotationInRadians2)
                {
                    SKPath path = new SKPath();
                    var rt = new SKRect(pt2.X - (widthHeight) / 2, pt2.Y - (widthHeight) / 2, pt2.X + (widthHeight) / 2, pt2.Y + (widthHeight) / 2);
                    path.AddRect(rt, SKPathDirection.Clockwise);

                    path.Transform(matrix2);
                    return path;
                }
                // ToBottomTrianglePoint and ToTopTrianglePoint do the same mapping: scale by 36
                // dips and offset by the button centre.
                SKPoint ToBottomTrianglePoint(SKPoint pt2)
                {
                    return new SKPoint(pt2.X * _36dps + pt.X, pt2.Y * _36dps + pt.Y);
                }
                SKPoint ToTopTrianglePoint(SKPoint pt2)
                {
                    return new SKPoint(pt2.X * _36dps + pt.X, pt2.Y * _36dps + pt.Y);
                }

                // Mapping (x, y) to (y, -x) turns each vertex a quarter turn. The left triangle,
                // with negative x, lands below the centre and becomes the bottom one. For example,
                // (-0.34, 0.30) becomes (0.30, 0.34).
                var ptsB = FlipHorizontalLeftTriangleCoordinates().Select(pt2 => new SKPoint(pt2.Y, -pt2.X)).Select(ToBottomTrianglePoint).ToArray();
                var ptsT = FlipHorizontalRightTriangleCoordinates().Select(pt2 => new SKPoint(pt2.Y, -pt2.X)).Select(ToTopTrianglePoint).ToArray();

                SKPath pathB = new SKPath();
                pathB.AddPoly(ptsB, true);
                pathB.Transform(matrix2);

                SKPath pathT = new SKPath();
                pathT.AddPoly(ptsT, true);
                pathT.Transform(matrix2);

                yield return new Path
                {
                    DrawStyle = Path.EDrawStyle.ForHitting,
                    SKPath = HitSquarePath(pt, _36dps, Delegate.RotationInRadians),
                };
                yield return new Path
                {
                    SKPath = pathT,
                    DrawStyle = Path.EDrawStyle.WhiteBackgroundStroke4dps,
                };
                yield return new Path
                {
                    SKPath = pathB,
                    DrawStyle = Path.EDrawStyle.WhiteBackgroundStroke4dps,
                };
                // Here the top triangle is filled and the bottom one only outlined.
                yield return new Path
                {
                    SKPath = pathT,
                    DrawStyle = Path.EDrawStyle.BlackFillStroke2dps,
                };
                yield return new Path
                {
                    SKPath = pathB,
                    DrawStyle = Path.EDrawStyle.BlackStroke2dps,
                };
            }
        }
        /// <summary>
        /// Source of all geometry and state (rect, matrix, scales, rotation, flags). Most members
        /// dereference it without a null check, so it must be set before use.
        /// </summary>
        public ISelectionRectangleBaseDelegate Delegate { get; set; }
        /// <summary>
        /// Converts a length in millimetres to document units. Paint uses it to derive the dip
        /// size; when it is unset, one dip is taken as one document unit.
        /// </summary>
        public Func<float, float> RealWorldMmAsDocumentUnit { protected get; set; }
        public object? Document { get; protected set; }

        /// <summary>
        /// Centre of the original rect mapped through the matrix, so it follows rotation, scale and
        /// translation.
        /// </summary>
        public SKPoint CenterPoint
        {
            get
            {
                var matrix = Delegate.Matrix;
                return matrix.MapPoint(Delegate.OriginalRect.MidX, Delegate.OriginalRect.MidY);
            }
        }
        /// <summary>
        /// Maps the original rect's left-top corner through the matrix.
        /// </summary>
        public SKPoint BottomRightPoint
        {
            get
            {
                var matrix = Delegate.Matrix;
                return matrix.MapPoint(Delegate.OriginalRect.Left, Delegate.OriginalRect.Top);
            }
        }
        /// <summary>
        /// Maps the original rect's right-top corner through the matrix.
        /// </summary>
        public SKPoint BottomLeftPoint
        {
            get
            {
                var matrix = Delegate.Matrix;
                return matrix.MapPoint(Delegate.OriginalRect.Right, Delegate.OriginalRect.Top);
            }
        }
        /// <summary>
        /// Maps the original rect's right-bottom corner through the matrix.
        /// </summary>
        public SKPoint TopLeftPoint
        {
            get
            {
                var matrix = Delegate.Matrix;
                return matrix.MapPoint(Delegate.OriginalRect.Right, Delegate.OriginalRect.Bottom);
            }
        }
        /// <summary>
        /// Maps the original rect's left-bottom corner through the matrix.
        /// </summary>
        public SKPoint TopRightPoint
        {
            get
            {
                var matrix = Delegate.Matrix;
                return matrix.MapPoint(Delegate.OriginalRect.Left, Delegate.OriginalRect.Bottom);
            }
        }
        /// <summary>
        /// Until a value is assigned, this tracks CenterPoint and moves with the selection. After
        /// the first assignment it stays at that fixed point, and no member here resets it to
        /// undefined.
        /// </summary>
        public SKPoint RotationAxisPoint 
        {
            get
            {
                if (_rotationAxisDefined == RotationAxisEnum.undefined)
                {
                    return CenterPoint;
                }
                else
                {
                    return _rotationAxisPoint;
                }
            }
            set
            {
                _rotationAxisPoint = value;
                _rotationAxisDefined = RotationAxisEnum.defined;
            }
        }
        RotationAxisEnum _rotationAxisDefined = RotationAxisEnum.undefined;
        SKPoint _rotationAxisPoint = new SKPoint();
        /// <summary>
        /// When false, Paint skips the corner handles and the rotation axis marker. It starts true
        /// and HideScaleHandlers clears it.
        /// </summary>
        bool _withScaleHandlers;

        /// <summary>
        /// True when both transformed edge lengths are at least 36 dips. For example, a 100 by 20
        /// unit rect at identity with 1 dip = 1 unit gives min(20, 100) = 20, which is under 36, so
        /// CornerPaths shows only the bottom-right handle.
        /// </summary>
        protected bool HasMultipleCorners
        {
            get
            {
                var matrix = Delegate.Matrix;
                var originalRect = Delegate.OriginalRect;

                // Three consecutive corners (right-top, right-bottom, left-bottom) give the two
                // edge lengths after transformation, which already include scale and skew.
                var pts = new[] { new SKPoint() { X = originalRect.Right, Y= originalRect.Top }, new SKPoint() { X = originalRect.Right, Y= originalRect.Bottom }, new SKPoint() { X = originalRect.Left, Y= originalRect.Bottom }
                };
                pts = matrix.MapPoints(pts);
                var maxWidth = Math.Min((pts[0] - pts[1]).Length, (pts[1] - pts[2]).Length);

                var _36dps = _1dipInDocUnits * 36;

                return maxWidth >= _36dps;
            }
        }

        /// <summary>
        /// Returns null for selections below the flip threshold, which hides and disables the
        /// rotation axis marker.
        /// </summary>
        public SKPoint? RotationAxis()
        {
            if (!BigEnoughForFlips)
            {
                return null;
            }
            return RotationAxisPoint;
        }
        public SelectionRectangleBase()
        {
            _withScaleHandlers = true;
        }

        public void updateSelectionRectangleStatus(bool status)
        {
            ShowMeasurement = status;
        }

        public void updateSelectionRectangleStatusBox(bool status)
        {
            ShowMeasurementBox = status;
        }
        public bool getSelectionRectangleStatusBoxStatus()
        {
            return ShowMeasurementBox;
        }

        public void UpdateIsMatric(bool status)
        {
            IsMetric = status;
        }
        /// <summary>
        /// Draws circle dashed lines around this view this to the specified canvas
        /// </summary>
        public void Paint(SKCanvas canvas)
        {
            // Draws a rounded box just below the selection bounds. It shows either the rotation
            // angle (while a rotation is in progress) or height and width, in millimetres or
            // inches depending on IsMetric. Text size and padding are fixed canvas units and are
            // not scaled by the dip size.
            void DrawDimensions(SKCanvas r, SKRect bounds)
            {
                try
                {
                    double w = 0.0;
                    double h = 0.0;
                    if (IsMetric)
                    {
                        w = WidthInDmm();
                        h = HeightInDmm();
                    }
                    else
                    {
                        // Treats WidthInDmm as millimetres and divides by 25.4 for inches. For
                        // example, 127 becomes "5.0\"".
                        w = WidthInDmm() / 25.4;
                        h = HeightInDmm() / 25.4;
                    }

                    string bw = IsMetric ? "mm" : "\"";

                    string wi = $"Width: {w:F1}{bw}";
                    string he = $"Height: {h:F1}{bw}";
                    string an = $"{RadianToDegree(Delegate.RotationInRadians).ToString()}" + "°";

                    bool isWhiteMode = false;

                    // In dark theme the text is white on a dark box; otherwise it is black on a
                    // light box.
                    isWhiteMode = Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark;

                    using var paint = new SKPaint
                    {
                        Color = isWhiteMode ? SKColors.White : SKColors.Black,
                        TextSize = 5f,
                        IsAntialias = true,
                        TextAlign = SKTextAlign.Left
                    };

                    float textWidth = 1f;
                    float textHeight = 1f;
                    // isAngleChange updates its last-seen state on each call. It is only called
                    // from here, so that state reflects the last painted measurement box.
                    bool anglered = isAngleChange();
                    if (anglered)
                    {
                        // Measure text
                        textWidth = paint.MeasureText(an);
                        textHeight = paint.FontMetrics.CapHeight;
                    } else
                    {
                        // Measure text
                        textWidth = Math.Max(paint.MeasureText(he), paint.MeasureText(wi));
                        textHeight = paint.FontMetrics.CapHeight;
                    }

                    float padding = 4f;

                    // Center the box horizontally within the selection rect
                    SKRect box = new SKRect(
                        bounds.Left + (bounds.Width - textWidth - padding * 2) / 2,
                        bounds.Bottom + 5,
                        bounds.Left + (bounds.Width + textWidth + padding * 2) / 2,
                        bounds.Bottom + 5 + textHeight * (anglered? 1 : 2) + padding * (anglered? 2: 3)
                    );

                    // Draw semi-transparent box
                    using var boxPaint = new SKPaint
                    {
                        Color = isWhiteMode ? SKColor.Parse("#383838") : SKColor.Parse("#f9f9f9"),
                        IsAntialias = true
                    };

                    r.DrawRoundRect(box, 4, 4, boxPaint);

                    if(anglered)
                    {
                        SKPoint an_pos = new SKPoint(box.Left + padding,
                        box.Top + padding + textHeight);
                        r.DrawText(an, an_pos, paint);
                    } else
                    {
                        // Draw text inside the box
                        SKPoint textPos = new SKPoint(box.Left + padding,
                        box.Top + padding + textHeight);
                        // Height is drawn on the first line and width on the second, one text
                        // height plus padding lower.
                        r.DrawText(he, textPos, paint);

                        // Draw text inside the box
                        SKPoint textPos2 = new SKPoint(box.Left + padding,
                        box.Top + padding + textHeight * 2 + padding);
                        r.DrawText(wi, textPos2, paint);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Outline colour turns red when the design is outside the hoop or flagged as outside.
            // It feeds the bounds line paints and the multi-design stroke.
            SKColor strokeColor = SKColors.Black;
            if (!Delegate.IsInHoop)
            {
                strokeColor = SKColors.Red;
            }

            if (Delegate.IsOutside)
            {
                strokeColor = SKColors.Red;
            }

            // Recomputes the dip size on every paint from the length 0.15875 mm. The handle and
            // hit-test geometry below, including later Hit* calls, depends on this value.
            _1dipInDocUnits = RealWorldMmAsDocumentUnit?.Invoke(0.15875f) ?? 1;
            var _12dips = _1dipInDocUnits * 12; var _8dips = _1dipInDocUnits * 8;

            // Dash pattern of 12 dips drawn and 8 dips skipped, starting at phase 0.
            var paintDotted = new SKPaint { Style = SKPaintStyle.Stroke, Color = strokeColor, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true, PathEffect = SKPathEffect.CreateDash(new[] { _12dips, _8dips }, 0) };
            SKPaint paintStrokeWhiteThick = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = _1dipInDocUnits * 4, IsAntialias = true };
            SKPaint paintFillWhite = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.White, IsAntialias = true };
            SKPaint paintFillBlack = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.Black, IsAntialias = true };
            SKPaint paintStrokeWhiteThickDash = new SKPaint { Style = SKPaintStyle.StrokeAndFill, Color = SKColors.White, StrokeWidth = _1dipInDocUnits * 4, IsAntialias = true };
            SKPaint paintStrokeBlackThickDash = new SKPaint { Style = SKPaintStyle.StrokeAndFill, Color = SKColors.Black, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };
            SKPaint paintStrokeBlackThin = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };
            SKPaint paintStrokeRedThin = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Red, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };
            SKPaint paintStrokeStrokeWhiteThickDashThick = new SKPaint { Style = SKPaintStyle.Stroke, Color = strokeColor, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };
            var paintBlur = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = _1dipInDocUnits * 8, IsAntialias = true };
            var paintMultiDesignBounds = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.LightGray, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };
            var paintMultiDesignBoundsStroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = strokeColor, StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };
            var paintStrokeDarkRedThin = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColor.Parse("#D30000"), StrokeWidth = _1dipInDocUnits * 2, IsAntialias = true };

            // Restores the canvas state after the frame is drawn; the measurement box is drawn
            // outside this scope.
            using (new SKAutoCanvasRestore(canvas))
            {
                // The delegate draws the outlines of the other sub-designs first, so this frame
                // paints on top of them.
                if (Delegate.Properties.HasFlag(SelectionRectangleBaseProperties.DrawMultiDesignBounds))
                {
                    var others = Delegate.MultiSubDesignsToDraw;

                    Delegate?.DrawOtherMultiDesignBoundsRectangles(canvas, paintMultiDesignBounds, paintMultiDesignBoundsStroke);
                }

                // VisiblePaths order decides stacking: bounds first, then rotation handle, then
                // corners and axis, then the flip buttons on top.
                foreach (var path in VisiblePaths())
                {
                    switch (path.DrawStyle)
                    {
                        case Path.EDrawStyle.WhiteBackground: canvas.DrawPath(path.SKPath, paintFillWhite); break;
                        case Path.EDrawStyle.WhiteBackgroundStroke4dps: canvas.DrawPath(path.SKPath, paintStrokeWhiteThickDash); break;
                        case Path.EDrawStyle.BlackFillStroke2dps: canvas.DrawPath(path.SKPath, paintStrokeBlackThickDash); break;
                        case Path.EDrawStyle.BlackStroke2dps: canvas.DrawPath(path.SKPath, paintStrokeBlackThin); break;
                        case Path.EDrawStyle.SolidBoundsLine2dps: canvas.DrawPath(path.SKPath, paintStrokeStrokeWhiteThickDashThick); break;
                        case Path.EDrawStyle.DashedBoundsLine2dps: canvas.DrawPath(path.SKPath, paintDotted); break;
                        case Path.EDrawStyle.WhiteStroke4dps: canvas.DrawPath(path.SKPath, paintStrokeWhiteThick); break;
                        case Path.EDrawStyle.RedStroke2dps: canvas.DrawPath(path.SKPath, paintStrokeRedThin); break;
                    }
                }
            }
            // Both static flags must be on; they are shared by all selection rectangles.
            if(ShowMeasurement && ShowMeasurementBox)
            {
                DrawDimensions(canvas, Bounds);
            }
        }
        /// <summary>
        /// Converts radians to degrees rounded to 3 decimals. For example, π/2 gives 90 and 1 gives
        /// 57.296.
        /// </summary>
        public static double RadianToDegree(double radian)
        {
            return Math.Round(radian * (180.0 / Math.PI), 3);
        }

        /// <summary>
        /// Gets the width of this view in document units
        /// </summary>
        public float WidthInDmm()
        {
            // Current width as the original rect width times ScaleX. For example, 50 × 2 = 100.
            return Delegate.ScaleX * Delegate.OriginalRect.Width;
        }

        /// <summary>
        /// Values remembered from the previous isAngleChange call, used to tell a rotation gesture
        /// from a resize.
        /// </summary>
        float lastAngle = 0;
        float lastWidth = 0;
        float lastHeight = 0;
        bool isLastAngleChanged = false;
        /// <summary>
        /// Returns true while the rotation differs from 0 and the size has stayed the same since
        /// the angle last changed. Trace: first call with rotation 0.5 (size unchanged) gives true;
        /// the next call with the same angle and size stays true; a size change gives false; a
        /// rotation of 0 always gives false.
        /// </summary>
        bool isAngleChange()
        {
            if (Delegate.RotationInRadians == 0)
            {
                isLastAngleChanged = false;
            }
            else if (lastWidth != WidthInDmm() || lastHeight != HeightInDmm())
            {
                isLastAngleChanged = false;
            }
            else if (lastAngle != Delegate.RotationInRadians)
            {
                isLastAngleChanged = true;
            }
            else if (isLastAngleChanged && lastWidth == WidthInDmm() && lastHeight == HeightInDmm())
            {
                isLastAngleChanged = true;
            }
            else
            {
                isLastAngleChanged = false;
            }

            // The last-seen values are stored after the decision, so the next call compares
            // against this call.
            lastAngle = Delegate.RotationInRadians;
            lastWidth = WidthInDmm();
            lastHeight = HeightInDmm();

            return isLastAngleChanged;
        }

        /// <summary>
        /// Gets the height of this view in document units
        /// </summary>
        public float HeightInDmm()
        {
            // Current height as the original rect height times ScaleY.
            return Delegate.ScaleY * Delegate.OriginalRect.Height;
        }

        /// <summary>
        /// ScaleX expressed as a percentage. For example, 1.25 gives 125.
        /// </summary>
        public float WidthPercentage()
        {
            return Delegate.ScaleX * 100f;
        }
        public float HeightPercentage()
        {
            return Delegate.ScaleY * 100f;
        }
        public float OriginalHeightInDmm
        {
            get { return Delegate.OriginalRect.Height; }
        }
        public float OriginalWidthInDmm
        {
            get { return Delegate.OriginalRect.Width; }
        }

        public bool ScaleProportionally()
        {
            return Delegate.ProportionalLocked;
        }
        public float Rotation()
        {
            return Delegate.RotationInRadians;
        }

        /// <summary>
        /// Returns factors relative to the current scale rather than absolute scales. For example,
        /// original width 50, ScaleX 2, ScaleY 1, target 150: the needed ScaleX is 3, giving (1.5,
        /// 1); with proportional lock the needed ScaleY is 3 × 1 / 2 = 1.5, giving (1.5, 1.5). An
        /// original width of 0 yields a non-finite factor.
        /// </summary>
        public (float, float) CalculateScaleFromWidth(double newSelectionWidth)
        {
            var scaleXNeeded = (float)newSelectionWidth / Delegate.OriginalRect.Width;
            var scaleYNeeded = Delegate.ScaleY;
            if (ScaleProportionally())
            {
                // Keeps the current ScaleY:ScaleX ratio when proportions are locked.
                scaleYNeeded = scaleXNeeded * Delegate.ScaleY / Delegate.ScaleX;
            }
            var scaleX = scaleXNeeded / Delegate.ScaleX;
            var scaleY = scaleYNeeded / Delegate.ScaleY;

            return (scaleX, scaleY);
        }
        /// <summary>
        /// Mirror of CalculateScaleFromWidth with the roles of X and Y swapped. The result is
        /// likewise relative to the current scale.
        /// </summary>
        public (float, float) CalculateScaleFromHeight(double newSelectionHeight)
        {
            var scaleYNeeded = (float)newSelectionHeight / Delegate.OriginalRect.Height;
            var scaleXNeeded = Delegate.ScaleX;
            if (ScaleProportionally())
            {
                scaleXNeeded = scaleYNeeded * Delegate.ScaleX / Delegate.ScaleY;
            }
            var scaleX = scaleXNeeded / Delegate.ScaleX;
            var scaleY = scaleYNeeded / Delegate.ScaleY;

            return (scaleX, scaleY);
        }
        public (float, float) CalculateScaleFromWidthPercentage(double widthPercent)
        {
            // The argument is used directly as the target ScaleX, with no division by 100. So 1.5
            // means ScaleX 1.5, whereas WidthPercentage reports 150 for the same scale.
            var scaleXNeeded = (float)widthPercent;
            var scaleYNeeded = Delegate.ScaleY;
            if (ScaleProportionally())
            {
                scaleYNeeded = scaleXNeeded * Delegate.ScaleY / Delegate.ScaleX;
            }
            var scaleX = scaleXNeeded / Delegate.ScaleX;
            var scaleY = scaleYNeeded / Delegate.ScaleY;

            return (scaleX, scaleY);
        }
        public (float, float) CalculateScaleFromHeightPercentage(double heightPercent)
        {
            // Same as the width variant: the argument is taken as the absolute target ScaleY.
            var scaleYNeeded = (float)heightPercent;
            var scaleXNeeded = Delegate.ScaleX;
            if (ScaleProportionally())
            {
                scaleXNeeded = scaleYNeeded * Delegate.ScaleX / Delegate.ScaleY;
            }
            var scaleX = scaleXNeeded / Delegate.ScaleX;
            var scaleY = scaleYNeeded / Delegate.ScaleY;

            return (scaleX, scaleY);
        }
        public void SetScaleProportionally(bool scaleProportionally)
        {
            Delegate.ProportionalLocked = scaleProportionally;
        }
        /// <summary>
        /// Returns only the difference from the current rotation and changes nothing. For example,
        /// a target of 1.0 with a current rotation of 0.25 gives 0.75.
        /// </summary>
        public float RotateToAngle(double angleInRadians)
        {
            var deltaRot = (float)angleInRadians - Delegate.RotationInRadians;

            return deltaRot;
        }

        public bool HitTest(SKPoint location)
        {
            // Hit-testing of the selection body is left entirely to the delegate. With no delegate
            // it reports no hit.
            return Delegate?.HitTest(location) ?? false;
        }
        public PathHandleType? HitCornerTest(SKPoint location)
        {
            // Checks only the 36-dip hit squares, in reverse order. The bottom-right corner is
            // tested first and wins where squares overlap on a small selection.
            foreach (var path in CornerPaths().Where(path => path.DrawStyle == Path.EDrawStyle.ForHitting).Reverse())
            {
                if (path.SKPath.Contains(location.X, location.Y))
                {
                    return path.Type;
                }
            }
            return null;
        }

        public bool HitRotationHandleTest(SKPoint location)
        {
            // True if the point lies inside the rotation handle's rotated 36-dip hit square.
            return RotationHandlePaths().Where(path => path.DrawStyle == Path.EDrawStyle.ForHitting).Where(path => path.SKPath.Contains(location.X, location.Y)).Count() >= 1;
        }
        public bool HitRotationAxisTest(SKPoint location)
        {
            // Always false when the selection is below the flip threshold, since RotationAxisPaths
            // then yields nothing.
            return RotationAxisPaths().Where(path => path.DrawStyle == Path.EDrawStyle.ForHitting).Where(path => path.SKPath.Contains(location.X, location.Y)).Count() >= 1;
        }
        /// <summary>
        /// True when both transformed edge lengths are at least 72 dips, twice the corner
        /// threshold. Smaller selections hide the flip buttons and the rotation axis.
        /// </summary>
        protected bool BigEnoughForFlips
        {
            get
            {
                var matrix = Delegate.Matrix;
                var originalRect = Delegate.OriginalRect;

                var pts = new[] { new SKPoint() { X = originalRect.Right, Y= originalRect.Top }, new SKPoint() { X = originalRect.Right, Y= originalRect.Bottom }, new SKPoint() { X = originalRect.Left, Y= originalRect.Bottom }
                };
                pts = matrix.MapPoints(pts);
                var maxWidth = Math.Min((pts[0] - pts[1]).Length, (pts[1] - pts[2]).Length);

                var _36dps = _1dipInDocUnits * 72;
                if (maxWidth < _36dps)
                {
                    return false;
                }
                return true;
            }
        }
        public bool HitFlipVertical(SKPoint location)
        {
            // Yields nothing, and so returns false, when the selection is too small or not
            // Flippable.
            foreach (var path in FlipVertical().Where(path => path.DrawStyle == Path.EDrawStyle.ForHitting))
            {
                if (path.SKPath.Contains(location.X, location.Y))
                {
                    return true;
                }
            }

            return false;
        }
        public bool HitFlipHorizontal(SKPoint location)
        {
            foreach (var path in FlipHorizontal().Where(path => path.DrawStyle == Path.EDrawStyle.ForHitting))
            {
                if (path.SKPath.Contains(location.X, location.Y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Axis-aligned box around the four transformed corners, read from BoundOfPointsF as left,
        /// top, right, bottom. It is SKRect.Empty when no delegate is set.
        /// </summary>
        public SKRect Bounds
        {
            get
            {
                if (Delegate is ISelectionRectangleBaseDelegate d)
                {
                    var matrix = d.Matrix;
                    var originalRect = d.OriginalRect;

                    var pt_LT = matrix.MapPoint(new SKPoint(originalRect.Left, originalRect.Top));
                    var pt_RT = matrix.MapPoint(new SKPoint(originalRect.Right, originalRect.Top));
                    var pt_LB = matrix.MapPoint(new SKPoint(originalRect.Left, originalRect.Bottom));
                    var pt_RB = matrix.MapPoint(new SKPoint(originalRect.Right, originalRect.Bottom));

                    var bounds = Embroidery.MathsHelpers.BoundOfPointsF(new[] { pt_LT, pt_RT, pt_LB, pt_RB }, p => p.X, p => p.Y).ToArray();

                    return new SKRect(bounds[0], bounds[1], bounds[2], bounds[3]);
                }
                return SKRect.Empty;
            }
        }

        /// <summary>
        /// Only affects drawing through VisiblePaths; the corner and axis hit tests do not read
        /// this flag.
        /// </summary>
        internal void HideScaleHandlers()
        {
            _withScaleHandlers = false;
        }
        /// <summary>
        /// Square of side widthHeight centred on pt, rotated about pt. It is translated to the
        /// origin, rotated, and translated back.
        /// </summary>
        static internal SKPath CreateRotatedSquarePath(SKPoint pt, float widthHeight, float rotationInRadians2)
        {
            SKPath path = new SKPath();
            var rt = new SKRect(pt.X - (widthHeight) / 2, pt.Y - (widthHeight) / 2, pt.X + (widthHeight) / 2, pt.Y + (widthHeight) / 2);
            path.AddRect(rt, SKPathDirection.Clockwise);

            SKMatrix matrix2 = SKMatrix.Identity
                .PostConcat(SKMatrix.CreateTranslation(-pt.X, -pt.Y))
                .PostConcat(SKMatrix.CreateRotation(rotationInRadians2))
                .PostConcat(SKMatrix.CreateTranslation(pt.X, pt.Y));

            path.Transform(matrix2);
            return path;
        }
        /// <summary>
        /// Collects the part generators in stacking order and streams their non-hit layers. Corners
        /// and axis are included only while scale handlers are shown. The generators are lazy and
        /// run when Paint enumerates them.
        /// </summary>
        private IEnumerable<Path> VisiblePaths()
        {
            List<Path> paths = new List<Path>();
            var pathsets = new List<IEnumerable<Path>>();
            pathsets.Add(BoundsPaths());
            pathsets.Add(RotationHandlePaths());
            if (_withScaleHandlers)
            {
                pathsets.Add(CornerPaths());
                pathsets.Add(RotationAxisPaths());
            }
            pathsets.Add(FlipVertical());
            pathsets.Add(FlipHorizontal());

            foreach (var pathSet in pathsets)
            {
                foreach (var path in pathSet.Where(p => p.DrawStyle != Path.EDrawStyle.ForHitting))
                {
                    yield return path;
                }
            }
        }
    }
}
