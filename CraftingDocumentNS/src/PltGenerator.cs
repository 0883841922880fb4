/*
 * Turns a crafting document into plotter command text: HPGL with coordinates in PLT units (hpgl),
 * HPGL with coordinates in millimetres (hpglMm), or a cyreRa command stream. The static CreatePlt
 * overloads configure an instance and call the private CreatePlt. That method writes the header
 * and print-and-cut marker setup, then AppendPltElements picks path elements by the crafting
 * parameters, and CollectCommandsAndPositions flattens their segments into pen-up and pen-down
 * points. HandleBladeTipOffset adds overcuts and corner arcs to each pen-down run. For HPGL
 * output, consecutive PD commands are merged at the end. The static InitialX and InitialY are
 * shared by all instances and rewritten on every generation.
 */
using SkiaSharp;
using Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace CraftingDocumentNS
{
    public class PltGenerator
    {
        /// <summary>
        /// Shorthand that always produces cyreRa output with a document height hint of 0; the hint
        /// is read only in hpgl mode, where it flips y.
        /// </summary>
        public static PltContents CreatePlt(
            ICraftingDocument craftingDocument,
            CraftingParameters craftingParams,
            PltParameters pltParams)
        {
            return new PltContents(new PltGenerator
            {
                CraftingDocument = craftingDocument,
                DocumentHeightHintInPLTUnits = 0,
                PltMode = EPltMode.cyreRa,
                CraftingParams = craftingParams,
                PltParams = pltParams
            }.CreatePlt());
        }
        /// <summary>
        /// Full entry point; documentHeightHintInPLTUnits must be the document height in PLT units
        /// for hpgl mode to flip y correctly.
        /// </summary>
        public static PltContents CreatePlt(
             ICraftingDocument craftingDocument,
             CraftingParameters craftingParams,
             PltParameters pltParams,
             EPltMode pltMode,
             int documentHeightHintInPLTUnits)
        {
            return new PltContents(new PltGenerator
            {
                CraftingDocument = craftingDocument,
                DocumentHeightHintInPLTUnits = documentHeightHintInPLTUnits,
                PltMode = pltMode,
                CraftingParams = craftingParams,
                PltParams = pltParams
            }.CreatePlt());
        }

        ICraftingDocument CraftingDocument { get; set; }
        EPltMode PltMode { get; set; }
        CraftingParameters CraftingParams { get; set; }
        PltParameters PltParams { get; set; }
        /// <summary>
        /// True for every mode except cyreRa; it selects the ";" delimiter, PU/PD command names and
        /// the PD merging pass.
        /// </summary>
        public bool IsRealHPGL => PltMode != EPltMode.cyreRa;

        public int DocumentHeightHintInPLTUnits { get; set; }
        /// <summary>
        /// Static, so every generator shares these values and each CreatePlt call overwrites them.
        /// They take the marker-derived start position, or -40 and 100 when no marker rectangle is
        /// set.
        /// </summary>
        public static float InitialX { get; set; }
        public static float InitialY { get; set; }
        /// <summary>
        /// Builds the whole command string in a fixed order: init, tool and marker setup (cyreRa
        /// only), optional origin stroke, element commands, closing moves (cyreRa only), then PD
        /// merging (HPGL only). The order matters because the closing U command negates the opening
        /// marker offset.
        /// </summary>
        string CreatePlt()
        {
            float bladeTipOffsetInMM = PltParams.BladeTipOffsetInMM;

            // This is the nested StringBuilder below, not System.Text.StringBuilder; its delimiter
            // decides what AppendWithDelim adds.
            var sb = new StringBuilder()
            {
                Delimiter = IsRealHPGL ? ";" : " "
            };
            sb.AppendNoDelim(";IN;");
            var pamRect = PltParams.PrintAndCutMarkerRectF;
            if (!IsRealHPGL)
            {
                // Tool selection from head, tool type, velocity and force, written once before any
                // motion.
                sb.AppendNoDelim($"T{PltParams.Head},{PltParams.HeadToolType},{PltParams.Velocity},{PltParams.Force};");
                if (pamRect != null)
                {
                    float divisionValue = 0;
                    if (PltParams.IsMatMarginAdjustmentRequired)
                    {
                        // When the mat margin adjustment is on, 9 mm, converted to PLT units, is
                        // taken off the marker's Y position before it is used.
                        divisionValue = MesurementExtensions.MMToPLt(9f);
                    }
                    // The axes are swapped for the cutter: the marker rectangle's Y becomes the
                    // first coordinate and its X the second. For example, with Y=20 and the margin
                    // adjustment on, x is MMToPLt(20) minus MMToPLt(9), rounded.
                    var x = (int)Math.Round(MesurementExtensions.MMToPLt(pamRect.Value.Y) - divisionValue);
                    var y = (int)Math.Round(MesurementExtensions.MMToPLt(pamRect.Value.X));
                    // InitialX takes the value built from the rectangle's X, and InitialY the one
                    // built from its Y, which undoes the swap above.
                    InitialX = y;
                    InitialY = x;
                    // Instance flag, so a fresh generator without a marker falls through to the
                    // default start position below.
                    isInitalPosSet = true;
                    //Temporary condition for command Adjustment(cause of default photon mat).
                    if (!PltParams.IsCommandAdjustmentRequired)
                    {
                        sb.AppendNoDelim($"U{x},{y};");
                        sb.AppendNoDelim($"INPG;");
                    }

                    var height = (int)Math.Round(MesurementExtensions.MMToPLt(pamRect.Value.Height));
                    var width = (int)Math.Round(MesurementExtensions.MMToPLt(pamRect.Value.Width));

                    // Height comes before width, both rounded PLT units of the marker rectangle.
                    sb.AppendNoDelim($"TB26,{height},{width};");
                    sb.AppendNoDelim($"CT1;");
                }
            }

            if(!isInitalPosSet)
            {
                InitialX = -40;
                InitialY = 100;
            }
            if (pamRect == null)
            {
                // Exact float comparison, so only offsets passed as exactly 0.35 or 0.25 add this
                // pen-up to the origin and pen-down to 0,100. In cyreRa a space follows the ";" of
                // the first command, because AppendWithDelim only skips the delimiter when the
                // text already ends with it.
                if (bladeTipOffsetInMM == 0.35f || bladeTipOffsetInMM == 0.25f)
                {
                    sb.AppendWithDelim("U0,0;");
                    sb.AppendWithDelim("D0,100");
                }
            }
            AppendPltElements(CraftingDocument, sb, bladeTipOffsetInMM, PltParams.PrintCutPathOffsetInMM, PltParams.MaterialSizeWidthInMm);
            if (!IsRealHPGL)
            {
                if (pamRect != null)
                {
                    sb.AppendNoDelim("!PG;");
                }
                sb.AppendWithDelim("U0,0");      // finish
                if (pamRect != null)
                {
                    float divisionValue = 0;
                    if (PltParams.IsMatMarginAdjustmentRequired)
                    {
                        divisionValue = MesurementExtensions.MMToPLt(9f);
                    }
                    // The negated marker offset, the same values as the opening U command but with
                    // the sign flipped, so the head's offset is undone after cutting.
                    var x = -(int)Math.Round(MesurementExtensions.MMToPLt(pamRect.Value.Y) - divisionValue);
                    var y = -(int)Math.Round(MesurementExtensions.MMToPLt(pamRect.Value.X));

                    // IMPORTANT NOTE
                    // For 4A Machine, if you pressed cut fill in cutter and then press reset button, it does not align correctly.
                    // But if you move Head of 4A after cut fill, even in the case of reset, when printing, it goes to the correct Offset position.
                    // If the cut mode is changed, and if you start Crafting immediately
                    // without moving the head after loading the document, it proceeds to print at the offset of the old value.
                    // Using U0,0 alone is not enough, so the marker offset is undone by adding a U command at the end.

                    //Temporary condition for command Adjustment(cause of default photon mat).
                    if(!PltParams.IsCommandAdjustmentRequired)
                    {
                        sb.AppendNoDelim($"U{x},{y};");
                        sb.AppendNoDelim($"INPG;");
                    }
                }
                // Closes the cyreRa stream; nothing is appended after it.
                sb.AppendNoDelim("@;");
            }
            var result = sb.ToString();
            if (IsRealHPGL)
            {
                // Merges a PD command into the PD command before it. For example,
                // "PD1,2;PD3,4;PD5,6;" becomes "PD1,2,3,4;PD5,6;" in one pass and "PD1,2,3,4,5,6;"
                // in the next. Replace rescans from after each match, so the loop repeats until a
                // pass changes nothing.
                var regex = new System.Text.RegularExpressions.Regex(@"(PD[\-0-9]+[,\-0-9]+);PD([\-0-9]*,[\-0-9]*)");
                while (true)
                {
                    var result2 = regex.Replace(result, "$1,$2", 1000);
                    if (result.Equals(result2))
                    {
                        break;
                    }
                    result = result2;
                }
            }


            return result;
        }


        /// <summary>
        /// Drops only consecutive repeats, using Equals against the last yielded item; items equal
        /// to an earlier but not adjacent one are kept. For CommandAndPos, the default struct
        /// equality compares command, x and y.
        /// </summary>
        static IEnumerable<T> Unique<T>(IEnumerable<T> source)
        {
            object last = null;
            foreach (T x in source)
            {
                if (last == null || !x.Equals(last))
                {
                    last = x;
                    yield return x;
                }
            }
        }








        /// <summary>
        /// Collects millimetre-based commands for the selected elements, then writes each command
        /// name followed by its coordinate pair in the form the current PltMode needs. The offset
        /// tuple is used only in cyreRa mode.
        /// </summary>
        void AppendPltElements(ICraftingDocument craftingDocument, StringBuilder builder, float bladeTipOffsetInMM, ValueTuple<float, float> PrintCutPathOffsetInMM, float materialWidthInMm)
        {
            var cmds = new List<CommandAndPos>();
            CollectCommandsAndPositions(GetTargetPathElementAndTransforms(), cmds, bladeTipOffsetInMM, materialWidthInMm);

            if (!IsRealHPGL)
            {
                // cyreRa negates both axes before deduplication; the cyreRa case below then
                // negates and swaps them again on output.
                cmds = cmds.Select(c => new CommandAndPos
                {
                    command = c.command,
                    x = -c.x,
                    y = -c.y
                }).ToList();
            }
            foreach (var cmd in Unique(cmds)) // cyreRa needs relative commands
            {
                builder.AppendNoDelim(cmd.command);
                switch (PltMode)
                {
                    case EPltMode.hpgl:
                        {
                            float x = MesurementExtensions.MMToPLt(cmd.x);
                            // hpgl flips y against the height hint, so y grows upward from the
                            // bottom of a document of that height.
                            float y = DocumentHeightHintInPLTUnits - MesurementExtensions.MMToPLt(cmd.y);
                            builder.AppendWithDelim($"{(int)Math.Round(x)},{(int)Math.Round(y)}");
                        }
                        break;
                    case EPltMode.hpglMm:
                        {
                            float x = cmd.x;
                            float y = cmd.y;
                            // hpglMm writes the millimetre values rounded to whole numbers, with
                            // no unit conversion.
                            builder.AppendWithDelim($"{(int)Math.Round(x)},{(int)Math.Round(y)}");
                            break;
                        }
                    case EPltMode.cyreRa:
                        {
                            // Subtracts the print-and-cut path offset in PLT units, then writes y
                            // first and x second, both negated.
                            float x = MesurementExtensions.MMToPLt(cmd.x) - MesurementExtensions.MMToPLt(PrintCutPathOffsetInMM.Item1);
                            float y = MesurementExtensions.MMToPLt(cmd.y) - MesurementExtensions.MMToPLt(PrintCutPathOffsetInMM.Item2);
                            builder.AppendWithDelim($"{-(int)Math.Round(y)},{-(int)Math.Round(x)}");
                            break;
                        }
                }
            }

            // Yields only path elements that pass every filter: the material colour when one is
            // set, an accepted path type, and, for pen path types, both the pen type and the
            // stroke colour. Each element keeps its transform matrix.
            IEnumerable<(ICraftingDocumentPathElement, SKMatrix)> GetTargetPathElementAndTransforms()
            {
                foreach (var (element, matrix) in craftingDocument.ElementsAndTransforms)
                {
                    if (!(element is ICraftingDocumentPathElement path))
                    {
                        continue;
                    }
                    bool isMaterialColorMatched = true;
                    if (CraftingParams.MaterialColor.HasValue)
                    {
                        if (!CraftingParams.MaterialColor.Value.Equals(path.MaterialColor))
                        {
                            isMaterialColorMatched = false;
                        }
                    }
                    bool isPathAccepted = true;
                    if (!CraftingParams.HasAcceptedPathType(path.PathType))
                    {
                        isPathAccepted = false;
                    }
                    bool isPenTypeMatched = true;
                    if (CraftingParams.IsPenPathType(path.PathType))
                    {
                        if (!CraftingParams.PenPathIsType(path.PenType))
                        {
                            isPenTypeMatched = false;
                        }
                        // A wrong stroke colour rejects the path through isPathAccepted, with the
                        // same effect as any other failed filter.
                        if (!CraftingParams.PenPathIsColor(path.Stroke))
                        {
                            isPathAccepted = false;
                        }
                    }
                    if (isMaterialColorMatched && isPathAccepted && isPenTypeMatched)
                    {
                        yield return (path, matrix);
                    }
                }
            }
        }
        /// <summary>
        /// Minimal builder that tracks a command delimiter. AppendWithDelim adds the delimiter only
        /// when missing: with ";", "10,20" becomes "10,20;" and "U0,0;" stays unchanged.
        /// </summary>
        class StringBuilder
        {
            public string Delimiter { get; set; } = " ";
            public void AppendNoDelim(string s)
            {
                _sb.Append(s);
            }
            public void AppendWithDelim(string s)
            {
                _sb.Append(s.EndsWith(Delimiter) ? s : (s + Delimiter));
            }
            public override string ToString()
            {
                return _sb.ToString();
            }
            public System.Text.StringBuilder _sb = new System.Text.StringBuilder();
        }
        /// <summary>
        /// Set at the start of CollectCommandsAndPositions to PU/PD for HPGL or U/D for cyreRa.
        /// </summary>
        private string PenUpCmd { get; set; }
        private string PenDownCmd { get; set; }
        /// <summary>
        /// Points at the caller's list during CollectCommandsAndPositions, so added commands land
        /// directly in AppendPltElements' list.
        /// </summary>
        private List<CommandAndPos> _cmds;
        private bool isInitalPosSet;

        /// <summary>
        /// Depth-first walk yielding SvgPath elements, descending into SvgGroup children; all other
        /// element kinds, and their children, are skipped.
        /// </summary>
        static IEnumerable<SvgPath> EnumeratePaths(ICollection<SvgElement> elements)
        {
            foreach (var e in elements)
            {
                if (e is SvgPath)
                {
                    yield return (SvgPath)e;
                    continue;
                }
                if (e is SvgGroup)
                {
                    foreach (var p in EnumeratePaths(e.Children))
                    {
                        yield return p;
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Extends the segment from ptFrom through ptTo by bladeTipOffsetInMM past ptTo. For
        /// example, (0,0) to (10,0) with 0.25 gives (10.25,0). The two points must differ, or the
        /// length in the divisor is zero.
        /// </summary>
        static PointF CalculateOvercutPoint(PointF ptFrom, PointF ptTo, float bladeTipOffsetInMM)
        {
            var nLength = Math.Sqrt((ptTo.X - ptFrom.X) * (ptTo.X - ptFrom.X) + (ptTo.Y - ptFrom.Y) * (ptTo.Y - ptFrom.Y));
            var nX = ptFrom.X + (ptTo.X - ptFrom.X) * (nLength + bladeTipOffsetInMM) / nLength;
            var nY = ptFrom.Y + (ptTo.Y - ptFrom.Y) * (nLength + bladeTipOffsetInMM) / nLength;
            var point = new PointF((float)nX, (float)nY);

            return point;
        }

        /// <summary>
        /// Samples the arc of the given radius around arcCentre between the directions of two unit
        /// vectors, always along the shorter way round. NaN angles, as produced by normalising a
        /// zero-length segment, give an empty list.
        /// </summary>
        static List<PointF> GetArcPoints(PointF arcCentre, float arcRadius, PointF startVector, PointF endVector)
        {
            var arcPoints = new List<PointF>();

            var startAngle = Math.Atan2(startVector.Y, startVector.X);      //  (atan2 returns a value between -PI and PI, a negative value is anticlockwise)
            var endAngle = Math.Atan2(endVector.Y, endVector.X);            //  (atan2 returns a value between -PI and PI, a negative value is anticlockwise)
            if (double.IsNaN(startAngle) || double.IsNaN(endAngle))
            {
                return arcPoints;
            }
            // A gap over pi means the direct difference goes the long way, so the smaller angle
            // gains 2pi. For example, start 170° and end -170° become 170° and 190°, a 20° sweep.
            if (Math.Abs(endAngle - startAngle) > Math.PI)
            {
                if (endAngle < startAngle)
                {
                    endAngle += Math.PI * 2;
                }
                else
                {
                    startAngle += Math.PI * 2;
                }
            }

            var angleIncrement = Math.PI / 8;     //  Number of ARC segments

            // Both ends are included, so a quarter turn gives ceil((pi/2)/(pi/8)) = 4 steps and 5
            // points.
            var steps = (int)Math.Ceiling(Math.Abs(endAngle - startAngle) / angleIncrement);
            for (int i = 0; i <= steps; i++)
            {
                var x = arcCentre.X + Math.Cos(startAngle + (endAngle - startAngle) * i / steps) * arcRadius;
                var y = arcCentre.Y + Math.Sin(startAngle + (endAngle - startAngle) * i / steps) * arcRadius;

                arcPoints.Add(new PointF((float)x, (float)y));
            }

            return arcPoints;
        }

        /// <summary>
        /// Maps the four Bézier control points through Transform when one is given, then subdivides
        /// the curve with MathsHelpers and returns the points as PointF.
        /// </summary>
        static ICollection<PointF> GetPoints(PointF start, PointF firstControlPoint, PointF secondControlPoint, PointF end, SKMatrix? Transform)
        {
            //  Real Points calculated with the current transformation Matrix.
            
            float[] x = new float[4], y = new float[4];

            x[0] = start.X;
            y[0] = start.Y;
            x[1] = firstControlPoint.X;
            y[1] = firstControlPoint.Y;
            x[2] = secondControlPoint.X;
            y[2] = secondControlPoint.Y;
            x[3] = end.X;
            y[3] = end.Y;
            if (Transform != null)
            {
                foreach (var i in new int[] { 0, 1, 2, 3 })
                {
                    SKPoint realPoint = Transform.Value.MapPoint(x[i], y[i]);
                    x[i] = realPoint.X;
                    y[i] = realPoint.Y;
                }
            }

            var pts = MathsHelpers.SubdivideCubicBezierCurve(0.25f, false, x[0], y[0], x[1], y[1], x[2], y[2], x[3], y[3]).Select(p => new PointF(p.Item1, p.Item2)).ToArray();

            return pts;
        }


        /// <summary>
        /// Turns a path into alternating cut and gap runs along its length. The path is flattened
        /// into one polyline per moveTo, then emitted as separate moveTo/lineTo pairs for cut runs
        /// only. Cut and gap default to 2 when unset and must be positive, or L never grows.
        /// </summary>
        static IEnumerable<PathElementSegment> GetPerforatedCutSegments(ICraftingDocumentPathElement path, SKMatrix matrix)
        {
            const float granularity = 0.01f;
            var cut = path.StrokeCutLength ?? 2;
            var gap = path.StrokeGapLength ?? 2;
            float currentX, currentY;

            var sequences = new List<List<(float, float)>>();

            foreach (var seg in path.GetSegments(matrix))
            {
                switch (seg.type)
                {
                    // The segments must start with moveTo, because lineTo and curve points are
                    // added to the last sequence.
                    case PathElementSegmentType.moveTo:
                        NewSeq();
                        currentX = seg.points4[0].Item1;
                        currentY = seg.points4[0].Item2;
                        sequences.Last().Add((currentX, currentY));
                        break;
                    case PathElementSegmentType.lineTo:
                        currentX = seg.points4[1].Item1;
                        currentY = seg.points4[1].Item2;
                        sequences.Last().Add((currentX, currentY));
                        break;
                    case PathElementSegmentType.cubicBezierTo:
                        {
                            var pts = MathsHelpers.SubdivideCubicBezierCurve(granularity, true, seg.points4[0].Item1, seg.points4[0].Item2, seg.points4[1].Item1, seg.points4[1].Item2, seg.points4[2].Item1, seg.points4[2].Item2, seg.points4[3].Item1, seg.points4[3].Item2);
                            foreach (var p in pts)
                            {
                                currentX = p.Item1; currentY = p.Item2;
                                sequences.Last().Add((currentX, currentY));
                            }
                            break;
                        }
                }
            }
            // Adds a trailing empty sequence, which the filter removes along with any single-point
            // sequences that have no length to cut.
            NewSeq();
            sequences = sequences.Where(x => x.Count() > 1).ToList();

            foreach (var sequence in sequences)
            {
                var pl = new PolylineWithLengths(sequence);
                var lens = pl.Lengths;
                float L = 0;
                bool isLineNotMove = true;
                var maxLen = lens.Last();
                var xy0 = pl.Fxy(0);
                // Walks arc length from 0 to the last entry of Lengths, alternating the cut and
                // gap lengths and clamping at the end. For example, a length of 5 with 2 and 2
                // gives a cut over 0–2, a gap over 2–4, then a cut over 4–5.
                while (L < maxLen)
                {
                    var len1 = L;
                    if (isLineNotMove) len1 += cut; else len1 += gap;
                    len1 = Math.Min(len1, maxLen);
                    var tss = PolylineWithLengthsHelpers.FindTsToMakeAccurateLines(pl, L, len1, isLineNotMove, 0.05f);
                    foreach (var ts in tss)
                    {
                        var xy1 = pl.Fxy(ts);
                        // Each part of a cut run becomes its own moveTo plus lineTo. Gap parts
                        // only move xy0 forward, so the next cut starts where the gap ended.
                        if (isLineNotMove)
                        {
                            yield return new PathElementSegment
                            {
                                type = PathElementSegmentType.moveTo,
                                points4 = new ValueTuple<float, float>[]
                                {
                                     new ValueTuple<float, float>(xy0.Item1, xy0.Item2),
                                     new ValueTuple<float, float>(0, 0),
                                     new ValueTuple<float, float>(0, 0),
                                     new ValueTuple<float, float>(0, 0)
                                }
                            };
                            yield return new PathElementSegment
                            {
                                type = PathElementSegmentType.lineTo,
                                points4 = new ValueTuple<float, float>[]
                                {
                                     new ValueTuple<float, float>(xy0.Item1, xy0.Item2),
                                     new ValueTuple<float, float>(xy1.Item1, xy1.Item2),
                                     new ValueTuple<float, float>(0, 0),
                                     new ValueTuple<float, float>(0, 0)
                                }
                            };
                        }
                        xy0 = xy1;
                    }

                    L = len1;
                    isLineNotMove = !isLineNotMove;
                }
            }

            void NewSeq()
            {
                sequences.Add(new List<(float, float)>());
            }
        }
        /// <summary>
        /// Offsets a pen-down run by the blade tip distance. It adds an overcut before the first
        /// point, a rounded arc around each inner vertex, and an overcut past each vertex and the
        /// end point. A run with fewer than two distinct points returns an empty list.
        /// </summary>
        static List<PointF> HandleBladeTipOffset(List<PointF> originalPts, float bladeTipOffsetInMM)
        {
            if (bladeTipOffsetInMM == 0)
            {
                return originalPts;
            }

            var l = new List<PointF>();
            PointF? ptPrior2 = null;
            PointF? ptPrior = null;
            PointF? ptCurrent = null;
            // Deduplicating consecutive points keeps every segment length above zero for the
            // normalisation and overcut division.
            foreach (var pt in Unique(originalPts))
            {
                ptPrior2 = ptPrior;
                ptPrior = ptCurrent;
                ptCurrent = pt;

                if (ptPrior != null)
                {
                    // First segment only: an overcut extending backward beyond the first point.
                    // For example, (0,0)→(10,0) with 0.25 yields (-0.25,0).
                    if (l.Count == 0)
                    {
                        var op = CalculateOvercutPoint(ptCurrent.Value, ptPrior.Value, bladeTipOffsetInMM);
                        l.Add(op);
                    }

                    if (ptPrior2 != null)
                    {
                        var xv1 = ptPrior.Value.X - ptPrior2.Value.X;
                        var yv1 = ptPrior.Value.Y - ptPrior2.Value.Y;
                        var lenv1 = (float)Math.Sqrt(xv1 * xv1 + yv1 * yv1);
                        var xv2 = ptCurrent.Value.X - ptPrior.Value.X;
                        var yv2 = ptCurrent.Value.Y - ptPrior.Value.Y;
                        var lenv2 = (float)Math.Sqrt(xv2 * xv2 + yv2 * yv2);
                        var arcPoints = GetArcPoints(ptPrior.Value, bladeTipOffsetInMM, new PointF(xv1 / lenv1, yv1 / lenv1), new PointF(xv2 / lenv2, yv2 / lenv2));
                        if (arcPoints.Count > 0)
                        {
                            // The first arc point equals the overcut point just added past this
                            // vertex, so it is dropped to avoid a repeat.
                            arcPoints.RemoveAt(0);
                        }
                        l.AddRange(arcPoints);
                    }
                    {
                        var op = CalculateOvercutPoint(ptPrior.Value, ptCurrent.Value, bladeTipOffsetInMM);
                        l.Add(op);
                    }
                }
            }
            // With more than two points, overlap points from getOverlapPoints are added after the
            // last point, so the cutter travels back over the start of the run.
            if (l.Count > 2)
            {
                var x = getOverlapPoints(l);
                l.AddRange(x);
            }
            return l;
        }


        /// <summary>
        /// Converts the selected elements into pen commands in millimetres. A moveTo first flushes
        /// the buffered pen-down points through HandleBladeTipOffset and then adds a pen-up at the
        /// move point. lineTo and curve segments only buffer points, adding their start point when
        /// the buffer is empty.
        /// </summary>
        void CollectCommandsAndPositions(IEnumerable<(ICraftingDocumentPathElement, SKMatrix)> elements, List<CommandAndPos> cmds, float bladeTipOffsetInMM, float MaterialWidthInMm)
        {
            PenUpCmd = IsRealHPGL ? "PU" : "U";
            PenDownCmd = IsRealHPGL ? "PD" : "D";

            _cmds = cmds;

            var downPointsBuffer = new List<PointF>();
            void ConsumeDownPointsBuffer(float? altOffsetInMM)
            {
                if (downPointsBuffer.Count > 0)
                {
                    foreach (var p in HandleBladeTipOffset(downPointsBuffer, altOffsetInMM ?? bladeTipOffsetInMM))
                    {
                        _cmds.Add(new CommandAndPos { command = PenDownCmd, x = p.X, y = p.Y });
                    }
                    downPointsBuffer.Clear();
                }
            }

            foreach (var (path, matrix) in elements)
            {
                float? altOffsetInMM = null;
                bool forcePenDownEnd = false;
                // Perforated paths are pre-split into cut pieces. The buffer from earlier elements
                // is flushed first with the normal offset, and their own pieces use a zero blade
                // offset.
                var segs = path.PathType == CraftingPathType.perforated_cut ? GetPerforatedCutSegments(path, matrix) : path.GetSegments(matrix);
                if (path.PathType == CraftingPathType.perforated_cut)
                {
                    ConsumeDownPointsBuffer(null);
                    altOffsetInMM = 0;
                    forcePenDownEnd = true;
                }
                foreach (var seg in segs)
                {
                    switch (seg.type)
                    {
                        case PathElementSegmentType.moveTo:
                            if (downPointsBuffer.Count > 0)
                            {
                                foreach (var p in HandleBladeTipOffset(downPointsBuffer, altOffsetInMM ?? bladeTipOffsetInMM))
                                {
                                    _cmds.Add(new CommandAndPos { command = PenDownCmd, x = p.X, y = p.Y });
                                }
                                downPointsBuffer.Clear();
                            }
                            _cmds.Add(new CommandAndPos { command = PenUpCmd, x = seg.points4[0].Item1, y = seg.points4[0].Item2 });
                            break;
                        case PathElementSegmentType.lineTo:
                            if (downPointsBuffer.Count == 0)
                            {
                                downPointsBuffer.Add(new PointF(seg.points4[0].Item1, seg.points4[0].Item2));
                            }
                            downPointsBuffer.Add(new PointF(seg.points4[1].Item1, seg.points4[1].Item2));
                            break;
                        case PathElementSegmentType.cubicBezierTo:
                            {
                                if (downPointsBuffer.Count == 0)
                                {
                                    downPointsBuffer.Add(new PointF(seg.points4[0].Item1, seg.points4[0].Item2));
                                }

                                // Curves are flattened at 0.05 here, coarser than the 0.01 used
                                // for perforated paths, and the points are added to the same
                                // buffer as lines.
                                var pts = MathsHelpers.SubdivideCubicBezierCurve(0.05f, true, seg.points4[0].Item1, seg.points4[0].Item2, seg.points4[1].Item1, seg.points4[1].Item2, seg.points4[2].Item1, seg.points4[2].Item2, seg.points4[3].Item1, seg.points4[3].Item2);
                                foreach (var p in pts)
                                {
                                    downPointsBuffer.Add(new PointF(p.Item1, p.Item2));
                                }
                                break;
                            }
                    }
                }
                // Perforated paths flush at the element end with a zero offset. Other paths may
                // keep buffering into the next element and are flushed by the next moveTo, the
                // start of a perforated element, or the final call.
                if (forcePenDownEnd)
                {
                    ConsumeDownPointsBuffer(altOffsetInMM);
                }
            }
            // Flushes whatever the last non-perforated element left in the buffer.
            ConsumeDownPointsBuffer(null);
        }

        /*
        * Supplier fix for double cut issue
        */
        private static List<PointF> getOverlapPoints(List<PointF> generatedPoints)
        {
            // Picks points near the start of the list to append after its end, judged by distance
            // from the first point. Above 5, one point is found by halving toward the first point;
            // below 2, the following points are taken until one lies more than 2 away or the list
            // ends; from 2 to 5, the second point is used.
            List<PointF> overlapPoints = new List<PointF>();
            float minOffset = 2f;
            float maxOffset = 5f;
            int presentIndex = 0;
            if (generatedPoints.Count != 0)
            {
                float distance = distanceBetweenPoints(generatedPoints[0], generatedPoints[++presentIndex]);

                if (distance > maxOffset)
                {
                    // For example, first (0,0) and second (12,0): halving gives (6,0), then (3,0),
                    // which is under 5 and is returned.
                    PointF partialOverlapPoint = findPointWithinLimit(generatedPoints[0], generatedPoints[presentIndex++], maxOffset);
                    overlapPoints.Add(partialOverlapPoint);
                }
                else if (distance < minOffset)
                {
                    while (distance < minOffset)
                    {
                        if (generatedPoints.Count <= presentIndex)
                        {
                            return overlapPoints;
                        }

                            // The first pass re-reads the second point; each pass adds the point,
                            // so all points up to and including the first one beyond 2 are
                            // returned.
                            distance = distanceBetweenPoints(generatedPoints[0], generatedPoints[presentIndex++]);
                        if (distance > minOffset)
                        {
                            overlapPoints.Add(generatedPoints[presentIndex-1]);
                            return overlapPoints;
                        }
                        overlapPoints.Add(generatedPoints[presentIndex-1]);
                    }
                }
                else
                {
                    overlapPoints.Add(generatedPoints[presentIndex]);
                    return overlapPoints;
                }
                
            }
            return overlapPoints;
        }

        /// <summary>
        /// Plain Euclidean distance; both arguments must have a value.
        /// </summary>
        private static float distanceBetweenPoints(PointF? firstPoint, PointF? secondPoint)
        {
            var nXDiff = secondPoint.Value.X - firstPoint.Value.X;
            var nYDiff = secondPoint.Value.Y - firstPoint.Value.Y;
            var lineDistance = (float)Math.Sqrt(nXDiff * nXDiff + nYDiff * nYDiff);
            return lineDistance;
        }

        /// <summary>
        /// Halves the second point toward the first until it lies closer than distanceOffset, then
        /// returns that point.
        /// </summary>
        private static PointF findPointWithinLimit(PointF firstPoint, PointF secondPoint, float distanceOffset)
        {
            if (distanceBetweenPoints(firstPoint, secondPoint) < distanceOffset)
            {
                return secondPoint;
            }
            else
            {
                return findPointWithinLimit(firstPoint,findMidPoint(firstPoint, secondPoint),distanceOffset);
            }
            
            
        }
        private static PointF findMidPoint(PointF firstPoint, PointF secondPoint)
        {
            var xMidPoint = (secondPoint.X + firstPoint.X) / 2;
            var yMidPoint = (secondPoint.Y + firstPoint.Y) / 2;
            return new PointF(xMidPoint, yMidPoint);
        }
        /*Supplier patch ends*/

        struct CommandAndPos
        {
            /// <summary>
            /// Command name such as PU, PD, U or D; x and y are in millimetres until
            /// AppendPltElements converts them.
            /// </summary>
            public string command;
            public float x;
            public float y;
        }
    }
}
