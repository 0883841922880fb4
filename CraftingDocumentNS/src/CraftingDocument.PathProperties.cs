/*
 * Reads and edits the drawing properties of the document's selected elements, as one part of
 * CraftingDocument. The Get methods walk SelectedObjects once. They keep the first path's value
 * and move a PathPropertyState from unknown to on to mixed as later paths disagree, so a caller
 * gets one shared value plus a state saying whether it really is shared. The
 * ConvertSelectedPathsTo methods build a fresh PathProperties for the target path type and pass
 * it, with a chosen material color, to each path's SetPathProperties. The SetSelectedPaths methods
 * instead write single properties in place; some are filtered by path type and some report whether
 * anything changed. Every method reads the selection at call time and keeps only local variables
 * between steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CraftingDocumentNS;
using SkiaSharp;


namespace CraftingDocumentNS
{
    public partial class CraftingDocument : ICraftingDocument
    {
        /// <summary>
        /// Changes the opacity of the captured mat guide image only while the selection is empty,
        /// and returns true only when a new value was actually written. With one or more selected
        /// objects it returns false without touching any element.
        /// </summary>
        public bool SetCapturedMatGuideOpacity(float opacity)
        {
            bool changed = false;

            // Writes the selection count to the console on every call, before the empty-selection
            // check runs.
            Console.Write($"Crtafing Document seleceted object count = {SelectedObjects.Count()}");

            //We allow only if nothing selected
            if (SelectedObjects.Count() == 0)
            {
                // Picks the first image element whose ContainedUsage is capturematguide; further
                // matches are ignored, and no match at all leaves the result false.
                var capturedMatGuideIamgeElement = Elements.OfType<ICraftingDocumentImageElement>()
                .FirstOrDefault(item => item.ContainedUsage == CraftingUsage.capturematguide);

                if (capturedMatGuideIamgeElement != null)
                {
                    if (capturedMatGuideIamgeElement is ICraftingDocumentImageElement imageElement)
                    {
                        // float.Equals compares exactly, so setting 0.5 over 0.5 returns false,
                        // while 0.5 over 0.6 writes the value and returns true.
                        if (!imageElement.Opacity.Equals(opacity))
                        {
                            imageElement.Opacity = opacity;
                            changed = true;
                        }
                    }
                }
            }



            return changed;
        }

        /// <summary>
        /// Returns a flag together with a SelectedPathProperties that every selected path element
        /// has been passed to. The flag starts true only when exactly one object is selected. It is
        /// cleared when that object is a path element but not a lettering element, so it ends true
        /// only for a single selection that is a lettering element or not a path element at all. An
        /// empty selection gives false with an untouched properties object.
        /// </summary>
        public (bool IsMixed, SelectedPathProperties CommonPathProperties) GetSelectedPathProperties()
        {
            SelectedPathProperties commonProperties = new SelectedPathProperties();

            IEnumerable<ICraftingDocumentElement> selectedObjects = SelectedObjects;

            bool _isPathSelectionHomogeneous = selectedObjects.Count() == 1;

            // Iterate through selected objects and check if they are of the same type
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    // If it's not a LetteringElement, mark as mixed
                    if (element is not ICraftingDocumentLetteringElement)
                    {
                        _isPathSelectionHomogeneous = false;
                    }

                    // Both calls receive each selected path element in turn, so whatever the
                    // properties object gathers comes from all selected paths, not just the first.
                    commonProperties.SetPathType(pathElement);
                    commonProperties.SetPenType(pathElement);                    

                }
            }

            return (_isPathSelectionHomogeneous, commonProperties);
        }

        /// <summary>
        /// Finds whether all selected path elements share one stroke color. The state goes from
        /// unknown to on at the first path and from on to mixed at the first disagreement. The
        /// switch has no mixed case, so later paths are ignored once mixed. The returned color is
        /// always the first path's stroke, even when mixed: red, red, blue gives (mixed, red), and
        /// a selection without paths gives (unknown, null).
        /// </summary>
        public (PathPropertyState IsMixed, CraftingDocumentRGB? CommonStrokeColor) GetSelectedPathStrokeColor()
        {
            CraftingDocumentRGB? commonStrokeColor = null;
            PathPropertyState state = PathPropertyState.unknown;

            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var currentStrokeColor = pathElement.Stroke;

                    switch (state)
                    {
                        case PathPropertyState.unknown:
                            // A null stroke on the first path is stored as the common value as
                            // well, so null takes part in the comparison like any color.
                            commonStrokeColor = currentStrokeColor;
                            state = PathPropertyState.on;
                            break;

                        // A set stroke against a null one counts as a difference, and so do two
                        // set strokes with unequal values; two null strokes keep the state on.
                        case PathPropertyState.on:
                            // If the current stroke color is different from the common one, mark as mixed
                            if (commonStrokeColor.HasValue != currentStrokeColor.HasValue)
                            {
                                state = PathPropertyState.mixed;
                            }

                            if (commonStrokeColor.HasValue && currentStrokeColor.HasValue)
                            {
                                if (!currentStrokeColor.Value.Equals(commonStrokeColor.Value))
                                {
                                    state = PathPropertyState.mixed;
                                    }
                            }
                            break;

                        // No operation for other cases (off, mixed)
                    }
                }
            }

            return ((state, commonStrokeColor));
        }

        /// <summary>
        /// Same unknown, on, mixed walk as the stroke color lookup, applied to StrokeWidth on every
        /// selected path element whatever its path type. Widths are compared exactly with
        /// float.Equals, so widths 2, 2 and 2.5 give (mixed, 2), and widths 2 and null also give
        /// (mixed, 2).
        /// </summary>
        public (PathPropertyState IsMixed, float? CommonStrokeWidth) GetSelectedPathStrokeWidth()
        {
            float? commonStrokeWidth = null;
            PathPropertyState state = PathPropertyState.unknown;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var currentStrokeWidth = pathElement.StrokeWidth;

                    switch (state)
                    {
                        case PathPropertyState.unknown:
                            commonStrokeWidth = currentStrokeWidth;
                            state = PathPropertyState.on;
                            break;

                        case PathPropertyState.on:
                            // If the current stroke width is different from the common one, mark as mixed
                            if (commonStrokeWidth.HasValue != currentStrokeWidth.HasValue)
                            {
                                state = PathPropertyState.mixed;
                            }

                            if (commonStrokeWidth.HasValue && currentStrokeWidth.HasValue)
                            {
                                if (!currentStrokeWidth.Value.Equals(commonStrokeWidth.Value))
                                {
                                    state = PathPropertyState.mixed;
                                }
                            }
                            break;

                            // No operation for other cases (off, mixed)
                    }
                }
            }

            return ((state, commonStrokeWidth));
                    }

        /// <summary>
        /// Reports the shared StrokeCutLength of selected perforated cut paths only; paths of other
        /// types neither supply the first value nor cause a mix. A cut path plus one perforated cut
        /// path of length 3 gives (on, 3), and a selection with no perforated cut path gives
        /// (unknown, null).
        /// </summary>
        public (PathPropertyState IsMixed, float? CommonStrokeCutLength) GetSelectedPathStrokeCutLength()
        {
            float? commonStrokeCutLength = null;
            PathPropertyState state = PathPropertyState.unknown;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    // Lengths stored on other path types are left out, so a mixed result can only
                    // come from two perforated cut paths that differ.
                    if (pathElement.PathType == CraftingPathType.perforated_cut)
                    {
                        var currentStrokeCutLength = pathElement.StrokeCutLength;

                        switch (state)
                        {
                            case PathPropertyState.unknown:
                                commonStrokeCutLength = currentStrokeCutLength;
                                state = PathPropertyState.on;
                                break;

                            case PathPropertyState.on:
                                // If the current cut length is different from the common one, mark as mixed
                                if (commonStrokeCutLength.HasValue != currentStrokeCutLength.HasValue)
                                {
                                    state = PathPropertyState.mixed;
                                }

                                if (commonStrokeCutLength.HasValue && currentStrokeCutLength.HasValue)
                                {
                                    if (!currentStrokeCutLength.Value.Equals(commonStrokeCutLength.Value))
                                    {
                                        state = PathPropertyState.mixed;
                                    }
                                }
                                break;

                                // No operation for other cases (off, mixed)
                        }
                    }
                }
            }

            return ((state, commonStrokeCutLength));
        }

        /// <summary>
        /// Counterpart of the cut length lookup for StrokeGapLength, with the same perforated cut
        /// filter. The returned value is the first matching path's gap even when the state is
        /// mixed.
        /// </summary>
        public (PathPropertyState IsMixed, float? CommonStrokeGapLength) GetSelectedPathStrokeGapLength()
        {
            float? commonStrokGapeLength = null;
            PathPropertyState state = PathPropertyState.unknown;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType == CraftingPathType.perforated_cut)
                    {
                        var currentStrokeGapLength = pathElement.StrokeGapLength;

                        switch (state)
                        {
                            case PathPropertyState.unknown:
                                commonStrokGapeLength = currentStrokeGapLength;
                                state = PathPropertyState.on;
                                break;

                            case PathPropertyState.on:
                                // If the current gap length is different from the common one, mark as mixed
                                if (commonStrokGapeLength.HasValue != currentStrokeGapLength.HasValue)
                                {
                                    state = PathPropertyState.mixed;
                                }

                                if (commonStrokGapeLength.HasValue && currentStrokeGapLength.HasValue)
                                {
                                    if (!currentStrokeGapLength.Value.Equals(commonStrokGapeLength.Value))
                                    {
                                        state = PathPropertyState.mixed;
                                    }
                                }
                                break;

                                // No operation for other cases (off, mixed)
                        }
                    }
                }
            }

            return ((state, commonStrokGapeLength));
        }


        /// <summary>
        /// Compares StrokeOpacity across selected guide paths only; capturematguide paths and all
        /// other types are skipped. Guide opacities 0.5, 0.5 and 0.8 give (mixed, 0.5).
        /// </summary>
        public (PathPropertyState IsMixed, float? commonStrokeOpacity) GetSelectedPathStrokeOpacity()
        {
            float? commonStrokeOpacity = null;
            PathPropertyState state = PathPropertyState.unknown;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType == CraftingPathType.guide)
                    {
                        float? currentStrokeOpacity = pathElement.StrokeOpacity;

                        switch (state)
                        {
                            case PathPropertyState.unknown:
                                commonStrokeOpacity = currentStrokeOpacity;
                                state = PathPropertyState.on;
                                break;

                            case PathPropertyState.on:
                                // If the current opacity is different from the common one, mark as mixed
                                if (commonStrokeOpacity.HasValue != currentStrokeOpacity.HasValue)
                                {
                                    state = PathPropertyState.mixed;
                                }

                                if (commonStrokeOpacity.HasValue && currentStrokeOpacity.HasValue)
                                {
                                    if (!currentStrokeOpacity.Value.Equals(commonStrokeOpacity.Value))
                                    {
                                        state = PathPropertyState.mixed;
                                    }
                                }
                                break;

                                // No operation for other cases (off, mixed)
                        }
                    }
                }
            }

            return ((state, commonStrokeOpacity));
        }

        /// <summary>
        /// Same walk for Fill over every selected path element. A first path with no fill followed
        /// by a filled one gives mixed with a null common fill. In that case only the state, not
        /// the color, tells it apart from a selection whose paths all have no fill.
        /// </summary>
        public (PathPropertyState IsMixed, CraftingDocumentRGB? CommonFillColor) GetSelectedPathFillColor()
        {
            CraftingDocumentRGB? commonFillColor = null;
            PathPropertyState state = PathPropertyState.unknown;

            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var currentFillColor = pathElement.Fill;

                    switch (state)
                    {
                        case PathPropertyState.unknown:
                            commonFillColor = currentFillColor;
                            state = PathPropertyState.on;
                            break;

                        case PathPropertyState.on:
                            if (commonFillColor.HasValue != currentFillColor.HasValue)
                            {
                                state = PathPropertyState.mixed;
                            }

                            if (commonFillColor.HasValue && currentFillColor.HasValue)
                            {
                                if (!currentFillColor.Value.Equals(commonFillColor.Value))
                                {
                                    state = PathPropertyState.mixed;
                                }
                            }
                            break;

                            // No operation for other cases (off, mixed)
                    }
                }
            }

            return ((state, commonFillColor));
        }

        /// <summary>
        /// Compares GuideColor across selected guide paths. Once both values are present it uses
        /// the enum's != operator; a null on one side and a value on the other is already a
        /// mismatch.
        /// </summary>
        public (PathPropertyState IsMixed, CraftingGuideColor? CommonGuideColor) GetSelectedPathGuideColor()
        {
            CraftingGuideColor? commonGuideColor = null;
            PathPropertyState state = PathPropertyState.unknown;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType == CraftingPathType.guide)
                    {
                        CraftingGuideColor? currentFillColor = pathElement.GuideColor;

                        switch (state)
                        {
                            case PathPropertyState.unknown:
                                commonGuideColor = currentFillColor;
                                state = PathPropertyState.on;
                                break;

                            case PathPropertyState.on:
                                if (commonGuideColor.HasValue != currentFillColor.HasValue)
                                {
                                    state = PathPropertyState.mixed;
                                }

                                if (commonGuideColor.HasValue && currentFillColor.HasValue)
                                {
                                    if (commonGuideColor.Value != currentFillColor.Value)
                                    {
                                        state = PathPropertyState.mixed;
                                    }
                                }
                                break;

                                // No operation for other cases (off, mixed)
                        }
                    }
                }
            }

            return ((state, commonGuideColor));
        }

        /// <summary>
        /// Works on the passed elements instead of SelectedObjects and looks only at print paths.
        /// The state never goes past on; a difference in MaterialColor shows instead as the common
        /// color being replaced with white (255, 255, 255). Red then blue gives (on, white), and a
        /// later white path then matches that white. No print path gives (unknown, null).
        /// </summary>
        private (PathPropertyState IsMixed, CraftingDocumentRGB? CommonPrintMaterialColor) GetPathPrintMaterialColor(IEnumerable<ICraftingDocumentElement> elements)
        {
            CraftingDocumentRGB? commonPrintMaterialColor = null;
            PathPropertyState state = PathPropertyState.unknown;


            foreach (var element in elements)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {

                    if (pathElement.PathType == CraftingPathType.print)
                    {
                        var currentMaterialColor = pathElement.MaterialColor;

                        // Only the first print path reaches this assignment, because the stored
                        // color is non-null from then on.
                        if (commonPrintMaterialColor == null)
                        {
                            commonPrintMaterialColor = currentMaterialColor;
                        }

                        switch (state)
                        {
                            // The first print path only moves the state to on; its color was
                            // already stored just above.
                            case PathPropertyState.unknown:
                                
                                state = PathPropertyState.on;
                                break;

                            case PathPropertyState.on:
                                // The common value holds either the first color or the white
                                // replacement. Any difference overwrites it with white instead of
                                // flagging mixed.
                                if (!currentMaterialColor.Equals(commonPrintMaterialColor))
                                {
                                    commonPrintMaterialColor = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
                                }
                                break;
                                
                        }
                        }

                    }
                }

            return ((state, commonPrintMaterialColor));
        }


        /// <summary>
        /// Runs the print material color lookup over the current selection. The returned state is
        /// unknown or on, never mixed.
        /// </summary>
        public (PathPropertyState IsMixed, CraftingDocumentRGB? CommonMaterialColor) GetSelectedPathPrintMaterialColor()
        {
            (PathPropertyState IsMixed, CraftingDocumentRGB? CommonPrintMaterialColor) retValue;


            IEnumerable<ICraftingDocumentElement> elements = SelectedObjects;

            retValue = GetPathPrintMaterialColor(elements);
                     

            return retValue;


        }


        /// <summary>
        /// Compares MaterialColor over path elements that are not print, guide or capturematguide
        /// paths. Unlike the print lookup it does flag mixed, and the returned color stays the
        /// first matching path's color. Cut red, score red and pen blue give (mixed, red), and a
        /// selection holding only guide and print paths gives (unknown, null).
        /// </summary>
        private (PathPropertyState IsMixed, CraftingDocumentRGB? CommonMaterialColor) GetPathMaterialColor(IEnumerable<ICraftingDocumentElement> elements)
        {
            CraftingDocumentRGB? commonMaterialColor = null;
            PathPropertyState state = PathPropertyState.unknown;
          

            foreach (var element in elements)
            {

                if (element is ICraftingDocumentPathElement pathElement)
                {                    

                    if ((pathElement.PathType != CraftingPathType.print) && (pathElement.PathType != CraftingPathType.guide) && (pathElement.PathType != CraftingPathType.capturematguide))
                    {
                        var currentMaterialColor = pathElement.MaterialColor;

                        // Only the first matching path sets the common color; after that it is
                        // never null, so this branch does not run again.
                        if (commonMaterialColor == null)
                        {
                            commonMaterialColor = currentMaterialColor;
                        }

                        switch (state)
                        {
                            case PathPropertyState.unknown:
                                state = PathPropertyState.on;

                                break;

                            case PathPropertyState.on:
                                // If the current material color is different from the common one, mark as mixed
                                if (!currentMaterialColor.Equals(commonMaterialColor))
                                {
                                    state = PathPropertyState.mixed;
                                }
                                break;

                                // No operation for other cases (off, mixed)
                        }
                    }
                }
            }

            return ((state, commonMaterialColor));
        }


        /// <summary>
        /// Runs the non-print material color lookup over the current selection and returns its
        /// result unchanged.
        /// </summary>
        public (PathPropertyState IsMixed, CraftingDocumentRGB? CommonMaterialColor) GetSelectedPathMaterialColor()
        {
            (PathPropertyState IsMixed, CraftingDocumentRGB? CommonMaterialColor) retValue;


            IEnumerable<ICraftingDocumentElement> elements = SelectedObjects;

            retValue = GetPathMaterialColor(elements);


            return retValue;
        }



        /// <summary>
        /// Builds one SelectedLetteringProperties from all selected lettering elements and ignores
        /// other selected objects. The first lettering element's text and letter properties are
        /// copied. Each later one clears Text outright and clears any field whose value differs,
        /// leaving null as the sign of no common value. A cleared field stays null because it is
        /// not compared again. With no lettering selected, the freshly constructed object is
        /// returned as is.
        /// </summary>
        public SelectedLetteringProperties GetSelectedLetteringProperties()
        {
            SelectedLetteringProperties commonProperties = new SelectedLetteringProperties();

            IEnumerable<ICraftingDocumentElement> selectedObjects = SelectedObjects;
            
            // False here means no lettering element has been seen yet; it turns true after the
            // first one and stays true.
            bool isFirtsTime = false;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentLetteringElement letteringElement)
                {       

                    if (isFirtsTime == false)
                    {
                        // Copies every tracked value from the first lettering element so that
                        // later elements have something to compare against.
                        commonProperties.Text = letteringElement.Letters;
                        commonProperties.FontFamilyKey = letteringElement.LetterProperties.FontFamilyKey;
                        commonProperties.FontStyleKey = letteringElement.LetterProperties.FontStyleKey;
                        commonProperties.SizeInMm = letteringElement.LetterProperties.SizeInMm;
                        commonProperties.Gap = letteringElement.LetterProperties.Gap;
                        commonProperties.LineHeight = letteringElement.LetterProperties.LineHeight;
                        commonProperties.Alignment = letteringElement.LetterProperties.Alignment;

                    }
                    else
                    {
                        // Text is cleared as soon as a second lettering element appears, even when
                        // both hold the same letters, so the result carries text only for a single
                        // lettering selection.
                        commonProperties.Text = null;
                        // The font family check uses IsNullOrEmpty, so an empty key is kept
                        // without comparison; the other fields are skipped only when null. Keys
                        // are compared with the string != operator, which is ordinal and case
                        // sensitive.
                        if (!string.IsNullOrEmpty(commonProperties.FontFamilyKey))
                            if (commonProperties.FontFamilyKey != letteringElement.LetterProperties.FontFamilyKey)
                                commonProperties.FontFamilyKey = null;
                        if (commonProperties.FontStyleKey != null)
                            if (commonProperties.FontStyleKey != letteringElement.LetterProperties.FontStyleKey)
                                commonProperties.FontStyleKey = null;
                        // Size, gap, line height and alignment are compared through their nullable
                        // Value. Sizes 12 and 12 keep 12, while 12 then 14 set SizeInMm to null
                        // for the rest of the loop.
                        if (commonProperties.SizeInMm != null)
                            if (commonProperties.SizeInMm.Value !=  letteringElement.LetterProperties.SizeInMm) 
                                commonProperties.SizeInMm = null;
                        if (commonProperties.Gap != null)
                            if (commonProperties.Gap.Value !=  letteringElement.LetterProperties.Gap)
                                commonProperties.Gap = null;
                        if (commonProperties.LineHeight != null)
                            if (commonProperties.LineHeight.Value !=  letteringElement.LetterProperties.LineHeight)
                                commonProperties.LineHeight = null;
                        if (commonProperties.Alignment != null)
                            if (commonProperties.Alignment.Value !=  letteringElement.LetterProperties.Alignment)
                                commonProperties.Alignment = null;

                    }

                    isFirtsTime = true;

                }

            }

            return commonProperties;
        }
               

        /// <summary>
        /// Turns every selected path that is not already a print path into one, choosing the print
        /// fill or stroke from what the old type drew. Pen paths keep their stroke and width, and
        /// cut paths are filled with their material color. Score, engrave and deboss paths get a
        /// black stroke of width 1.0, and perforated cut, guide and capturematguide paths get a
        /// white fill. Non-path objects and existing print paths are left alone.
        /// </summary>
        public void ConvertSelectedPathsToPrint()
        {

            // Defaults for the branches below: black stroke and width 1.0 for score, engrave and
            // deboss; white for fills and for the material color.
            CraftingDocumentRGB penBlack = new CraftingDocumentRGB { r = 0, g = 0, b = 0 };
            float strokeWidth = 1.0f;
            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };


            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.print)
                    {
                        PathProperties properties;

                        // Starts from a properties object holding only the new type; only the
                        // fields set in the branches below are added before it goes to
                        // SetPathProperties.
                        properties = new PathProperties { PathType = CraftingPathType.print };



                        // The material color passed on is white unless the path sits in an
                        // attached group, in which case the path's own material color is kept.
                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;



                        // Branches on the old type. A type not listed here gets a print path with
                        // neither fill nor stroke set.
                        if (pathElement.PathType == CraftingPathType.pen)
                        {
                            {
                                properties.Stroke = pathElement.Stroke;
                                properties.StrokeWidth = pathElement.StrokeWidth;                               

                            }
                        }
                        else if (pathElement.PathType == CraftingPathType.cut)
                        {
                            {                               
                                // A cut path's material color becomes the print fill, so a red cut
                                // turns into a red-filled print shape.
                                properties.Fill = pathElement.MaterialColor;
                            }
                        }
                        else if (pathElement.PathType == CraftingPathType.perforated_cut)
                        {
                            {                             
                                properties.Fill = defaultWhite;

                            }
                        }
                        else if (pathElement.PathType == CraftingPathType.score ||
                            pathElement.PathType == CraftingPathType.engrave ||
                            pathElement.PathType == CraftingPathType.deboss)
                        {
                            {

                                properties.Stroke = penBlack;
                                properties.StrokeWidth = strokeWidth;
                            }
                        }
                        else if (pathElement.PathType == CraftingPathType.guide)
                        {
                            {
                                properties.Fill = defaultWhite;
                            }
                        }
                        else if (pathElement.PathType == CraftingPathType.capturematguide)
                        {
                            {
                                properties.Fill = defaultWhite;
                            }
                        }


                        // Called once per converted path, with the assembled properties and the
                        // material color chosen above.
                        pathElement.SetPathProperties(properties, materialColor);


                    }
                }
            }

            


        }

        /// <param name="defaultPenType">Default pen style type</param>
        /// <param name="penWidth">Default stroke width</param>
        public void ConvertSelectedPathsToPen(string defaultPenType, float penWidth)
        {

            // Each selected path that is not already a pen path becomes one, with the given pen
            // type and width and a blue stroke. Only a print path that has a stroke replaces the
            // blue with its own stroke color. Material color is white unless the path is in an
            // attached group.
            CraftingDocumentRGB defaultBlue = new CraftingDocumentRGB { r = 0, g = 0, b = 255 };
            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };


            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.pen)
                    {
                        PathProperties properties;

                        properties = new PathProperties { PathType = CraftingPathType.pen, 
                            PenType = defaultPenType, Stroke = defaultBlue, StrokeWidth = penWidth};


                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;


                        if (pathElement.PathType == CraftingPathType.print)
                        {                            
                            // A print path without a stroke, such as a fill-only print shape,
                            // keeps the blue default.
                            if (pathElement.Stroke != null)
                            { properties.Stroke = pathElement.Stroke; }
                                
                        }
                                            
                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }

        }

        /// <summary>
        /// Converts selected non-cut paths to cut paths with no extra fields; the work is in
        /// choosing the material color. Pen, perforated cut, score, engrave and deboss paths keep
        /// their own material color. A print path outside an attached group takes its fill, when it
        /// has one, as the material color. Other sources get white unless grouped, so a red-filled
        /// ungrouped print path becomes a red cut.
        /// </summary>
        public void ConvertSelectedPathsToCut()
        {
            
            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };


            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.cut)
                    {
                        PathProperties properties;

                        properties = new PathProperties { PathType = CraftingPathType.cut };


                        // Default material color, which the branches below may override.
                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;


                        if (pathElement.PathType == CraftingPathType.print)
                        {
                            // Inside an attached group, the material color taken just above wins
                            // over the print fill.
                            if ((pathElement.Fill != null) && (!element.IsInAttachedGroup()))
                            { materialColor = (CraftingDocumentRGB)pathElement.Fill; }
                        }
                        else if (pathElement.PathType == CraftingPathType.pen ||
                                 pathElement.PathType == CraftingPathType.perforated_cut ||
                                 pathElement.PathType == CraftingPathType.score ||
                                 pathElement.PathType == CraftingPathType.engrave ||
                                 pathElement.PathType == CraftingPathType.deboss)
                        {
                            // These types keep their existing material color whether or not the
                            // path is grouped.
                            materialColor = pathElement.MaterialColor;
                        }


                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }





        }

        /// <summary>
        /// Converts selected paths to perforated cut with a cut length and gap length of 3 each,
        /// passed as floats. Pen, cut, score, engrave and deboss paths keep their material color.
        /// Print, guide and capturematguide paths get white unless they are in an attached group.
        /// </summary>
        public void ConvertSelectedPathsToPerforatedCut()
        {

            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
            // These two values are written into StrokeCutLength and StrokeGapLength. Paths that
            // are already perforated cut keep their own lengths because they are skipped below.
            const int dash = 3;
            const int gap = 3;


            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.perforated_cut)
                    {
                        PathProperties properties;

                        properties = new PathProperties
                        {
                            PathType = CraftingPathType.perforated_cut,
                            StrokeCutLength = (float)dash,
                            StrokeGapLength = (float)gap,
                        };


                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;



                        if (pathElement.PathType == CraftingPathType.pen ||
                             pathElement.PathType == CraftingPathType.cut ||
                             pathElement.PathType == CraftingPathType.score ||
                             pathElement.PathType == CraftingPathType.engrave ||
                             pathElement.PathType == CraftingPathType.deboss)
                        {
                            materialColor = pathElement.MaterialColor;                           
                        }



                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }





        }

        /// <summary>
        /// Converts selected paths to score and carries over the material color of pen, perforated
        /// cut, cut, engrave and deboss paths. Print, guide and capturematguide paths get white
        /// unless they are in an attached group.
        /// </summary>
        public void ConvertSelectedPathsToScore()
        {
          
            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
            


            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.score)
                    {
                        PathProperties properties;

                        // No score-specific fields are set, so only the type and the material
                        // color pass through SetPathProperties.
                        properties = new PathProperties
                        {
                            PathType = CraftingPathType.score,
                            
                        };


                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;



                        if (pathElement.PathType == CraftingPathType.pen ||
                             pathElement.PathType == CraftingPathType.perforated_cut ||
                             pathElement.PathType == CraftingPathType.cut ||
                             pathElement.PathType == CraftingPathType.engrave ||
                             pathElement.PathType == CraftingPathType.deboss)
                        {
                            materialColor = pathElement.MaterialColor;                            
                        }



                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }





        }

        /// <summary>
        /// Converts selected paths to engrave in the same way as the score conversion. Material
        /// color is carried over from pen, perforated cut, cut, score and deboss paths, and other
        /// sources get white unless grouped.
        /// </summary>
        public void ConvertSelectedPathsToEngrave()
        {

            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };



            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.engrave)
                    {
                        PathProperties properties;

                        properties = new PathProperties
                        {
                            PathType = CraftingPathType.engrave,

                        };


                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;



                        if (pathElement.PathType == CraftingPathType.pen ||
                             pathElement.PathType == CraftingPathType.perforated_cut ||
                             pathElement.PathType == CraftingPathType.cut ||
                             pathElement.PathType == CraftingPathType.score ||
                             pathElement.PathType == CraftingPathType.deboss)
                        {
                            materialColor = pathElement.MaterialColor;
                        }



                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }





        }

        /// <summary>
        /// Converts selected paths to deboss. Material color is carried over from pen, perforated
        /// cut, cut, score and engrave paths, and print, guide and capturematguide paths get white
        /// unless grouped.
        /// </summary>
        public void ConvertSelectedPathsToDeboss()
        {
            
            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };



            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.deboss)
                    {
                        PathProperties properties;

                        properties = new PathProperties
                        {
                            PathType = CraftingPathType.deboss,

                        };


                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;



                        if (pathElement.PathType == CraftingPathType.pen ||
                             pathElement.PathType == CraftingPathType.perforated_cut ||
                             pathElement.PathType == CraftingPathType.cut ||
                             pathElement.PathType == CraftingPathType.score ||
                             pathElement.PathType == CraftingPathType.engrave)                            
                        {
                            materialColor = pathElement.MaterialColor;
                        }



                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }

        }

        /// <summary>
        /// Converts selected paths to guide paths in red at half stroke opacity. Guide and
        /// capturematguide paths are both skipped, so this never turns a captured mat guide into an
        /// ordinary guide. Material color is white unless the path sits in an attached group.
        /// </summary>
        public void ConvertSelectedPathsToGuide()
        {
            CraftingGuideColor defaultGuideColor = CraftingGuideColor.Red;
            // This 0.5 is the opacity that GetSelectedPathStrokeOpacity reads and
            // SetSelectedPathsStrokeOpacity changes for guide paths.
            float defaultStrokeOpacity = 0.5f;
            CraftingDocumentRGB defaultWhite = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };

            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType != CraftingPathType.guide && pathElement.PathType != CraftingPathType.capturematguide)
                    {
                        PathProperties properties;

                        properties = new PathProperties { PathType = CraftingPathType.guide, 
                            GuideColor = defaultGuideColor, StrokeOpacity = defaultStrokeOpacity};


                        CraftingDocumentRGB materialColor = defaultWhite;
                        if (element.IsInAttachedGroup())
                            materialColor = pathElement.MaterialColor;

                        pathElement.SetPathProperties(properties, materialColor);

                    }
                }
            }
        }

        /// <summary>
        /// Applies a pen type and width to selected pen paths only. Other path types are left
        /// unchanged, and nothing reports whether a value differed.
        /// </summary>
        public void SetSelectedPathsPenType(string penType, float penWidth)
        {

            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (pathElement.PathType == CraftingPathType.pen)
                    {
                        pathElement.PenType = penType;
                        pathElement.StrokeWidth = penWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the stroke color on every selected path element whatever its type. The passed width
        /// is written only where no width is set, so existing widths are kept and a path with none
        /// gets one.
        /// </summary>
        public void SetSelectedPathsStrokeColor(CraftingDocumentRGB strokeColor, float strokeWidth)
        {
            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                        pathElement.Stroke = strokeColor;
                        if (pathElement.StrokeWidth == null)
                        {
                            pathElement.StrokeWidth = strokeWidth;
                        }
                }
            }
        }

        /// <summary>
        /// Removes the stroke from every selected path element and gives the passed fill color to
        /// any path that has no fill, so a shape is not left with neither stroke nor fill.
        /// </summary>
        public void SetSelectedPathsStrokeColorOff(CraftingDocumentRGB fillColor)
        {
            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                        pathElement.Stroke = null;
                        if (pathElement.Fill == null)
                        {
                            pathElement.Fill = fillColor;
                        }
                }
            }
        }

        /// <summary>
        /// Sets the width on every selected path element and, for paths that have no stroke, also
        /// writes the passed stroke color.
        /// </summary>
        public void SetSelectedPathsStrokeWidth(float strokeWidth, CraftingDocumentRGB strokeColor)
        {
            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                        pathElement.StrokeWidth = strokeWidth;
                        if (pathElement.Stroke == null)
                        {
                            pathElement.Stroke = strokeColor;
                        }
                }
            }
        }

        /// <summary>
        /// Writes the opacity to each selected guide path and returns true if any of them had no
        /// opacity or a different one. The value is written even when equal. Guide opacities 0.5
        /// and 0.8 set to 0.5 return true, and 0.5 and 0.5 return false.
        /// </summary>
        public bool SetSelectedPathsStrokeOpacity(float opacity)
        {
            bool changed = false;

            
            var selectedObjects = this.SelectedObjects;

            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement) 
                { 
                    if (pathElement.PathType == CraftingPathType.guide)
                    {
                        //chagned set only if value is null or not value changed
                        if (pathElement.StrokeOpacity == null || !pathElement.StrokeOpacity.Value.Equals(opacity))
                        {
                            changed = true;
                        }
                        pathElement.StrokeOpacity = opacity;
                        
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Same pattern for cut length on perforated cut paths: every such path is written, and the
        /// result is true when at least one length was null or different.
        /// </summary>
        public bool SetSelectedPathsStrokeCutLength(float cutLength)
        {
            bool changed = false;


            var selectedObjects = this.SelectedObjects;

            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement) 
                { 
                    if (pathElement.PathType == CraftingPathType.perforated_cut)
                    {
                        if (pathElement.StrokeCutLength == null || !pathElement.StrokeCutLength.Value.Equals(cutLength))
                        {
                            changed = true;
                        }

                        pathElement.StrokeCutLength = cutLength;
                    }
                }
            }
            return changed;
        }


        /// <summary>
        /// Same pattern for gap length on perforated cut paths, returning true when at least one
        /// gap was null or different.
        /// </summary>
        public bool SetSelectedPathsStrokeGapLength(float gapLength)
        {
            bool changed = false;


            var selectedObjects = this.SelectedObjects;

            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement) 
                { 
                    if (pathElement.PathType == CraftingPathType.perforated_cut)
                    {
                        if (pathElement.StrokeGapLength == null || !pathElement.StrokeGapLength.Value.Equals(gapLength))
                        {
                            changed = true;
                        }

                        pathElement.StrokeGapLength = gapLength;
                    }
                }
            }
            return changed;
        }


        /// <summary>
        /// Sets the fill on every selected path element regardless of type and reports nothing
        /// back.
        /// </summary>
        public void SetSelectedPathsFillColor(CraftingDocumentRGB fillColor)
        {
            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement) 
                { 
                        pathElement.Fill = fillColor;
                }
            }
        }

        /// <summary>
        /// Removes the fill and makes sure the path still has a stroke. Stroke color and width are
        /// filled in from the arguments only where missing, so existing stroke settings survive.
        /// </summary>
        public void SetSelectedPathsFillColorOff(CraftingDocumentRGB strokeColor, float strokeWidth)
        {
            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                        pathElement.Fill = null;

                        if (pathElement.Stroke == null)
                        {
                            pathElement.Stroke = strokeColor;
                        }
                        if (pathElement.StrokeWidth == null)
                        {
                            pathElement.StrokeWidth = strokeWidth;
                        }
                }
            }
        }



        /// <summary>
        /// Changes the guide color of selected guide paths only; capturematguide paths keep theirs.
        /// </summary>
        public void SetSelectedPathsGuideColor(CraftingGuideColor guideColor)
        {
            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement) 
                { 
                    if (pathElement.PathType == CraftingPathType.guide)
                    {
                        pathElement.GuideColor = guideColor;
                    }
                }
            }
        }

        /// <summary>
        /// Flattens elements into leaves: a group is replaced by what its GetLeafNodes returns, and
        /// any other element is yielded as it is. As an iterator it runs only when the result is
        /// enumerated, and each enumeration walks the input again.
        /// </summary>
        public IEnumerable<ICraftingDocumentElement> GetLeafElements(IEnumerable<ICraftingDocumentElement> elements)
        {
            // Loop through each node in the tree
            foreach (var element in elements)
            {
                if (element.IsGroupType())
                {
                    foreach (var item in element.GetLeafNodes())
                        yield return item;
                }
                else
                    yield return element;
            }
        }

        /// <summary>
        /// Writes a material color to path elements according to type. Print paths change only when
        /// includingPrintPaths is true or the path is in an attached group; guide and
        /// capturematguide paths never change; every other path type always does. Non-path elements
        /// are passed over.
        /// </summary>
        private void SetPathsMaterialColor(IEnumerable<ICraftingDocumentElement> elements, CraftingDocumentRGB materialColor, bool includingPrintPaths)
        {
                     

            foreach (var element in elements)
            {

                if (element is ICraftingDocumentPathElement pathElement)
                {
                  //Exception for print path and guide path
                    switch (pathElement.PathType)
                    { 
                        case CraftingPathType.print:
                            {
                                // With includingPrintPaths false, as SetSelectedPathsMaterialColor
                                // passes it, a print path changes only inside an attached group.
                                if (includingPrintPaths || element.IsInAttachedGroup())
                                {
                                    pathElement.MaterialColor = materialColor;
                                }

                                break;
                            }
                        case CraftingPathType.capturematguide:
                        case CraftingPathType.guide:
                            {
                                break;
                            }
                        default:
                            {
                                pathElement.MaterialColor = materialColor;

                                break;

                            }
                    }
                }
            }           

        }

        /// <param name="materialColor">Select material color</param>
        public void SetSelectedPathsMaterialColor(CraftingDocumentRGB materialColor)
        {
            // Starts from the elements returned by TopMostAttachedElements instead of
            // SelectedObjects, and expands groups into leaves before the type filter runs.
            IEnumerable<ICraftingDocumentElement> groups = TopMostAttachedElements();
            IEnumerable<ICraftingDocumentElement> leaves = GetLeafElements(groups);

            // Print paths outside attached groups keep their material color because
            // includingPrintPaths is false.
            SetPathsMaterialColor(leaves, materialColor, false);
        }

        /// <summary>
        /// Sets the name on selected PathElement and LetteringElement objects and returns true when
        /// at least one name actually changed. Equal names, or both names null, leave the element
        /// alone. String Equals is ordinal and case sensitive, so renaming Star to star counts as a
        /// change.
        /// </summary>
        public bool SetSelectedPathsName(string name)
        {
            bool changed = false;

            var selectedObjects = this.SelectedObjects;
            foreach (var element in selectedObjects)
            {
                if (element is PathElement pathElement)
                {
                    if ((pathElement.Name == null && name == null) || (pathElement.Name != null && pathElement.Name.Equals(name)))
                    {
                        // continue moves straight to the next element, so the lettering check
                        // below is skipped for an element whose path name already matches.
                        continue;
                    }
                    else
                    {
                        pathElement.Name = name;
                        changed = true;
                    }
                }
                if (element is LetteringElement letteringElement)
                {
                    // Both null means nothing to do. Otherwise the name is written when the
                    // current one is null or differs, including when the new name is null.
                    if (letteringElement.Name != null || name != null)
                    {
                        if (letteringElement.Name == null || !letteringElement.Name.Equals(name))
                        {
                            letteringElement.Name = name;
                            changed = true;
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Returns the name of the single selected path element, or an empty string when no path or
        /// more than one path is selected. A single path with no name returns its null name, so
        /// null and empty mean different things to the caller.
        /// </summary>
        public string GetSelectedPathName()
        {
            string commonName = string.Empty;
            PathPropertyState state = PathPropertyState.unknown;


            // Iterate through selected objects and check if they are of the same type
            foreach (var element in SelectedObjects)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    switch (state)
                    {
                        case PathPropertyState.unknown:
                            commonName = pathElement.Name;
                            state = PathPropertyState.on;
                            break;

                        // A second path ends the search for a shared name. Later paths fall into
                        // the mixed state, which has no case, and leave the empty string in place.
                        case PathPropertyState.on:
                            // More than one path selected, mark as mixed
                            commonName = string.Empty;   //A flag to set display text as empty
                            state = PathPropertyState.mixed;
                            break;

                            // No operation for other cases (off, mixed)
                    }
                }
            }

            return commonName;
        }
    }
}
