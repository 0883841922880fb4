using CommunityToolkit.Mvvm.ComponentModel;
using CraftingDocumentNS;
using EmbroideryApp.Embroidery;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views;
using EmbroideryApp.Views.Controls;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using SkiaSharp;
using System.Windows.Input;
using WH = EmbroideryApp.Views.Controls.EditSizeControl.WidthHeight;
using static CraftingDocumentNS.CraftingElementTypeExtension;
using static CraftingDocumentNS.CraftingExtensions;

namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        public double SelectionHeightPercentage
        {
            get
            {
                return _selectionHeightPercentage;
            }
            set
            {
                SetProperty(ref _selectionHeightPercentage, value);

            }
        }

        public bool CanTransformLockProportions
        {
            get
            {
                return _canTransformLockProportions;
            }
            set
            {
                SetProperty(ref _canTransformLockProportions, value);

            }
        }
        public bool TransformLockProportions
        {
            get
            {
                return _transformLockProportions;
            }
            set
            {
                SetProperty(ref _transformLockProportions, value);
            }
        }

        public bool TransformIndividually
        {
            get
            {
                return _transformIndividually;
            }
            set
            {
                SetProperty(ref _transformIndividually, value);
            }
        }
        public bool TransformIndividuallySwitch
        {
            get
            {
                return _transformIndividuallySwitch;
            }
            set
            {
                SetProperty(ref _transformIndividuallySwitch, value);
            }
        }
        public bool LastUsedSwitchState
        {
            get
            {
                return _lastUsedSwitchState;
            }
            set
            {
                SetProperty(ref _lastUsedSwitchState, value);
            }
        }
        public double SelectionHeightInMmString
        {
            get
            {
                return _selectionHeightString;
            }
            set
            {
                SetProperty(ref _selectionHeightString, value);
            }
        }
        public double SelectionWidthInMmString
        {
            get
            {
                return _selectionWidthString;
            }
            set
            {
                SetProperty(ref _selectionWidthString, value);

            }
        }
        public bool TransformLockObjects
        {
            get
            {
                return _transformLockObjects;
            }
            set
            {
                SetProperty(ref _transformLockObjects, value);
            }
        }
        public bool ResettransformLockObjectsSwitch
        {
            get
            {
                return _resettransformLockObjectsSwitch;
            }
            set
            {
                SetProperty(ref _resettransformLockObjectsSwitch, value);
            }
        }

        /// <summary>
        /// This should be merely a passthrough of ```TransformLockProportions```, except that if one (or both) 
        /// of ```SelectionWidthInMm``` and ```SelectionHeightInMm``` is zero, it is false.
        /// </summary>

        public bool EffectiveTransformLockProportions
        {
            get
            {
                // Both sides must exceed the tolerance before proportions can be locked, so a flat
                // or empty selection never scales by a zero ratio.
                if (Math.Abs(SelectionWidthInMm) > toleranceForDimensionScaling &&
                    Math.Abs(SelectionHeightInMm) > toleranceForDimensionScaling)
                {
                    return TransformLockProportions;
                }
                return false;
            }
        }

        public double TransformRotation
        {
            get
            {
                return _transformRotation;
            }
            set
            {
                SetProperty(ref _transformRotation, value);

            }
        }
        private double _lastIndividualTransformRotation;

        public void    OnTransformRotationChanged()
        {
            
            // if we're transforming individually, apply the rotation to each selected item
            if (TransformIndividually)
            {
                
                saveLastState();

                double rotationDelta = TransformRotation - _lastIndividualTransformRotation;
                _lastIndividualTransformRotation = TransformRotation;

                foreach (var item in CraftingDocument.SelectedObjectsAndGroups)
                {
                    // Elements whose parent is a group are skipped here; only elements outside a
                    // group are rotated on their own.
                    if (!item.Parent.IsGroupType())
                    {
                        RotateIndividually(item, rotationDelta);
                    }
                }
                
                
                SelectedSvgElementCounter += 1;

                _canvasPage.InvalidateSurface();

            }

            // otherwise (transform as a group) ask the main canvas page to realize a new selectionRectangle that respects the angle in the picker control
            else
            {
                // convert the angle from degrees into radians, which is how SelectionRectangle implements it
                float rotationAngleInRadians = (float)(this.TransformRotation * Math.PI / 180);

                SvgSelectionRectangle originalSelectionRectangle = _canvasPage.SelectionRectangle;

                if (originalSelectionRectangle is IWithReplaceableSelectedSvgElements selectionRectangle)
                {
                    // An unchanged angle leaves the document alone, so no empty undo step is
                    // recorded.
                    if (rotationAngleInRadians != originalSelectionRectangle.Rotation())
                    {
                        var docAtStart = this.CraftingDocument;

                        // per UndoRedoImplementation.md 
                        docAtStart.MakeAddPreUndoFunction().Invoke();
                        docAtStart.CloneElementsBeforeMutation();

                        // now, calculate new version of what's inside the selectionrectangle - - those are the elements we will rotate, 
                        // with setRotationFromPanel below, and that we will push back into the selectionRectangle, with ReplaceSelection            
                        var objectsToModify = docAtStart.ElementsToDrawBoundedInSelectionBox().Item2;
                        // The selection is rebuilt from the cloned elements, so the rotation acts
                        // on the copies the document now holds.
                        selectionRectangle.ReplaceSelection(objectsToModify);

                        _canvasPage.OnSetRotationFromPanel(originalSelectionRectangle, rotationAngleInRadians);
                        _canvasPage.InvalidateSurface();

                        BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                    }
                }
            }
            
            SvgElementCounter += 1;
        }

        internal void OnTransformRotationChangedOnTimer()
        {
            // Each call takes a ticket number, and only the call whose ticket is still the newest
            // after 200 ms applies the rotation. For example, three changes within 200 ms take
            // tickets 1, 2 and 3; the timers holding 1 and 2 see a newer count and do nothing, so
            // only the last value reaches the canvas.
            int countOfCalls = Interlocked.Increment(ref _transformRotationCounter);
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (countOfCalls == _transformRotationCounter)
                {
                    OnTransformRotationChanged();
                }

                // Returning false stops the timer after its first tick, so each call fires at most
                // once.
                return false; // runs once only
            });
        }

        public bool CanResize
        {
            get
            {
                return _canResize;
            }
            set
            {
                SetProperty(ref _canResize, value);

            }
        }

        public ICommand Rotate45
        {
            get
            {
                return new Command(() => OnRotate45());
            }
        }


        public ICommand Rotate90
        {
            get
            {
                return new Command(() => OnRotate90());
            }
        }
        void OnRotateN (double increaseInDegrees)
        {
            // if we're transforming individually, apply the rotation to each selected item
            if (TransformIndividually)
            {
                
                saveLastState();

                foreach (var item in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (!item.Parent.IsGroupType())
                    {
                        RotateIndividually(item, increaseInDegrees);
                    }
                }
                
                SelectedSvgElementCounter += 1;

                _canvasPage.InvalidateSurface();

            }
            // but if we're transforming the set the call should be coming from OnTransformRotationChanged
            else
            {
                const double degrees2Radians = 1 / 57.29577951308232; // ht. tutorialspoint
                // The increment is added to the current picker angle, so repeated presses build up
                // the rotation.
                var newAngle = this.TransformRotation + increaseInDegrees;
                // The sum is converted to radians for the helper and back to degrees. This keeps
                // the stored angle in the helper's range instead of letting it grow past a full
                // turn; for example, 170 + 45 = 215 comes back as -145 if the helper wraps into
                // -pi..pi.
                newAngle = MathsHelpers.CorrectAngleInRadiansToMinusPiPlusPiRange(newAngle * degrees2Radians) / degrees2Radians;
                this.TransformRotation = newAngle;  // go through the property set function to make sure canvasPage rotates too, as well as the degrees selection control.
                OnTransformRotationChanged();
            }
            
            SvgElementCounter += 1;
        }
        void OnRotate45()
        {
            OnRotateN(45);
        }
        public void RotateIndividually(ICraftingDocumentElement selectedSvgElement, double increaseInDegree)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            // Get the element's bounding box
            var bounds = selectedSvgElement.getElementBounds();
            // The pivot is the centre of the element's own bounds, so each element turns in place
            // rather than around the selection.
            float centerX = (float)bounds.Value.MidX;
            float centerY = (float)bounds.Value.MidY;
            SKPoint center = new SKPoint(centerX, centerY);

            // Create a rotation matrix around the center of the element
            SKMatrix rotationMatrix = SKMatrix.CreateRotation((float)increaseInDegree * (float)Math.PI / 180f, center.X, center.Y);
            
            // Apply the rotation to the element
            selectedSvgElement.TransformElement(rotationMatrix);
        }



        void OnRotate90()
        {
            OnRotateN(90);
        }

        public ICommand FlipLeftRight
        {
            get
            {
                return new Command(() => OnFlipLeftRight());
            }
        }
        public ICommand FlipUpDown
        {
            get
            {
                return new Command(() => OnFlipUpDown());
            }
        }
        void OnFlipGeneric(Func<SKPoint, SKMatrix> makeFlipMatrix, Func<double, double> MakeNewRotationInDegrees)
        {
            if (_canvasPage.SelectionRectangle != null)
            {
                var selectionRectangle = _canvasPage.SelectionRectangle;
                var selectionRect = selectionRectangle.Bounds;
                var originalMidPoint = new SKPoint(selectionRect.MidX, selectionRect.MidY);
                // The midpoint is stored in the selection rectangle's own coordinates before
                // anything changes. After the flip and rotation change, it is mapped back through
                // the new matrix, and the rectangle is shifted by the difference, so its centre
                // stays where it was on screen. If the matrix cannot be inverted, nothing is
                // flipped and no undo step is recorded.
                if (selectionRectangle.Matrix.TryInvert(out var transformInverse))
                {
                    var midPointChange = transformInverse.MapPoint(originalMidPoint.X, originalMidPoint.Y);
                    var docAtStart = this.CraftingDocument;

                    // per UndoRedoImplementation.md 
                    docAtStart.MakeAddPreUndoFunction().Invoke();
                    docAtStart.CloneElementsBeforeMutation();

                    var flipStart = makeFlipMatrix(originalMidPoint);
                    // Only SelectedObjects are flipped here, not SelectedObjectsAndGroups as in
                    // individual mode.
                    foreach (var item in docAtStart.SelectedObjects)
                    {
                        item.TransformElement(flipStart);
                    }

                    const double radians2Degrees = 57.29577951308232;
                    // Rotation() is in radians, and this constant converts it to degrees. The
                    // delta is converted back to radians before AdjustRotation.
                    var oldRotationInDegrees = selectionRectangle.Rotation() * radians2Degrees;
                    // A flip mirrors the selection's angle rather than keeping it. Left-right uses
                    // -old, so 30 degrees becomes -30 and the rectangle is turned by -60. Up-down
                    // uses 180 - old, so 30 becomes 150 and the rectangle is turned by +120.
                    var newRotationInDegrees = MakeNewRotationInDegrees(oldRotationInDegrees);
                    selectionRectangle.AdjustRotation((float)((newRotationInDegrees - oldRotationInDegrees) / radians2Degrees));

                    var newMidPointLocation = selectionRectangle.Matrix.MapPoint(midPointChange.X, midPointChange.Y);
                    var diffMidX = originalMidPoint.X - newMidPointLocation.X;
                    var diffMidY = originalMidPoint.Y - newMidPointLocation.Y;
                    selectionRectangle.AdjustTranslate(diffMidX, diffMidY);
                    // Rounded to one decimal place for the picker; 29.96 degrees shows as 30.0.
                    TransformRotation = Math.Round(selectionRectangle.Rotation() * radians2Degrees, 1);

                    // now, calculate new version of what's inside the selectionrectangle, and push it back into the selectionRectangle, with ReplaceSelection

                    if (selectionRectangle is IWithReplaceableSelectedSvgElements selectionRectangle2)
                    {
                        // The selection is rebuilt from the cloned elements so that it tracks the
                        // copies that were flipped.
                        var objectsToModify = docAtStart.ElementsToDrawBoundedInSelectionBox().Item2;
                        selectionRectangle2.ReplaceSelection(objectsToModify);
                    }

                    BumpSvgElementCounterAndPopulateFilmstripEtc(true); // should include undo/redo calls;  but not the actual selectionRectangle management stuff for undo/redo
                }
            }
        }


        public void FlipElementIndividually(ICraftingDocumentElement selectedSvgElement, int pos)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            // Get the bounding box of the element
            var bounds = selectedSvgElement.getElementBounds();
            float xmidPoint = (float)bounds.Value.MidX;
            float ymidPoint = (float)bounds.Value.MidY;
            var GroupMidPoint = new SKPoint(xmidPoint, ymidPoint);

            // Create a new matrix for the flip operation
            SKMatrix translateToOrigin = SKMatrix.CreateTranslation(-GroupMidPoint.X, -GroupMidPoint.Y);

            SKMatrix translateFromOrigin = SKMatrix.CreateTranslation(GroupMidPoint.X, GroupMidPoint.Y);
            // Create a new matrix for the flip operation inside the elements dimensions we are scaling   
            SKMatrix flipMatrix;
            // pos 0 mirrors left-right; any other value mirrors up-down.
            if(pos == 0) { flipMatrix = SKMatrix.CreateScale(-1, 1); }  // Flip LEFT - RIGHT
            else { flipMatrix = SKMatrix.CreateScale(1, -1); }  // Flip UP- DOWN
             
            

            // The element's centre is moved to the origin, mirrored, then moved back, so the
            // element flips in place. With a centre x of 50, x = 20 maps to 80.
            SKMatrix finalTransform = SKMatrix.Concat(translateFromOrigin, SKMatrix.Concat(flipMatrix, translateToOrigin));



            // Apply the flip to the element  
            selectedSvgElement.TransformElement(finalTransform);
             
           
        }


        void OnFlipLeftRight()
        {
            // if we're transforming individually, apply the flip to each selected item
            if (TransformIndividually)
            {
                
                saveLastState();

                foreach (var item in CraftingDocument.SelectedObjectsAndGroups)
                {
                    // Children of a group are skipped, so only elements outside a group are
                    // flipped one by one.
                    if (!item.IsParentGroupType())
                    {
                        FlipElementIndividually(item, 0);
                    }
                }
                
                SelectedSvgElementCounter += 1;
                
                _canvasPage.InvalidateSurface();

            }
            else
            {
                Func<SKPoint, SKMatrix> makeFlipMatrix = ptMid =>
                {
                    // The element is mirrored about the vertical line through the selection's
                    // centre: x' = 2 * midX - x, and y is unchanged.
                    SKMatrix ret = SKMatrix.CreateTranslation(-ptMid.X, 0);
                    ret = ret.PostConcat(SKMatrix.CreateScale(-1, 1));
                    return ret.PostConcat(SKMatrix.CreateTranslation(ptMid.X, 0));
                };
                Func<double, double> makeNewRotationInDegrees = (double oldRotationInDegrees) =>
                {
                    return -oldRotationInDegrees;
                };
                OnFlipGeneric(makeFlipMatrix, makeNewRotationInDegrees);
            }
            
            SvgElementCounter += 1;
        }
        void OnFlipUpDown()
        {
            // if we're transforming individually, apply the flip to each selected item
            if (TransformIndividually)
            {
                
                saveLastState();
                
                foreach (var item in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (!item.IsParentGroupType())
                    {
                        FlipElementIndividually(item, 1);
                    }
                }
                SelectedSvgElementCounter += 1;

                _canvasPage.InvalidateSurface();

            }
            else
            {
                Func<SKPoint, SKMatrix> makeFlipMatrix = ptMid =>
                {
                    // The element is mirrored about the horizontal line through the selection's
                    // centre: y' = 2 * midY - y, and x is unchanged.
                    SKMatrix ret = SKMatrix.CreateTranslation(0, -ptMid.Y);
                    ret = ret.PostConcat(SKMatrix.CreateScale(1, -1));
                    return ret.PostConcat(SKMatrix.CreateTranslation(0, ptMid.Y));
                };
                Func<double, double> makeNewRotationInDegrees = (double oldRotationInDegrees) =>
                {
                    return 180 - oldRotationInDegrees;
                };
                OnFlipGeneric(makeFlipMatrix, makeNewRotationInDegrees);
            }

            SvgElementCounter += 1;
        }


        /* -- New COntrol Logic, Size Transformation -- */

        /* -- Selection Size Control -- */
        public ICommand SelectionWidthChangedCmd
        {
            get
            {

                // In individual mode the debounced value comes from the string-backed width field,
                // and otherwise from SelectionWidthInMm.
                return new Command(() => OnSelectedWidthChangeOnTimer(this.TransformIndividually ? this.SelectionWidthInMmString : this.SelectionWidthInMm));
            }
        }
        public void OnSelectedWidthChangeOnTimer(double selectedWidth)
        {
            // The controls are updated straight away below, but the document change is held back
            // for 200 ms. Only the newest call within that window is applied.
            int countOfCalls = Interlocked.Increment(ref _selectedWidthChangedCounter);

            // In individual mode the percentage baseline is reset to the current rectangle before
            // each change, so the percentages start again from 100.
            if (TransformIndividually)
            {
                SetupSelectionPercentage();
            }

            if (TransformLockProportions)
            {
                UpdateOtherSelectedDimensionControl(selectedWidth, false);
            }
            else
            {
                (double widthPercent, double heightPercent) = CalculateUpdatedWidthHeightPercentages();

                this.SelectionWidthPercentage = widthPercent;
                this.SelectionHeightPercentage = heightPercent;
            }




            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (countOfCalls == _selectedWidthChangedCounter)
                {
                    OnSelectedWidthChanged((float)selectedWidth);
                }

                return false; // runs once only
            });
        }
        public ICommand SelectionHeightChangedCmd
        {
            get
            {

                // In individual mode the debounced value comes from the string-backed height
                // field, and otherwise from SelectionHeightInMm.
                return new Command(() => OnSelectedHeightChangeOnTimer(this.TransformIndividually ? this.SelectionHeightInMmString : this.SelectionHeightInMm));
            }
        }


        internal void OnSelectedHeightChangeOnTimer(double selectedHeight)
        {
            // this seems to eventually be the way the new height flows from the panel to the main Canvas

            int countOfCalls = Interlocked.Increment(ref _selectedHeightChangedCounter);


            if (TransformIndividually)
            {
                SetupSelectionPercentage();
            }

            if(TransformLockProportions)
            {
                UpdateOtherSelectedDimensionControl(selectedHeight, true);
            }
            else
            {
                (double widthPercent, double heightPercent) = CalculateUpdatedWidthHeightPercentages();

                this.SelectionWidthPercentage = widthPercent;
                this.SelectionHeightPercentage = heightPercent;
            }


            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (countOfCalls == _selectedHeightChangedCounter)
                {
                    OnSelectedHeightChanged((float)selectedHeight);

                }

                return false; // runs once only
            });
        }

        public ICommand SelectedWidthChanged
        {
            get
            {
                return new Command(() => OnSelectedWidthChangeOnTimer((float)SelectionWidthInMm));
            }
        }

        internal void OnSelectedWidthChanged(float selectedWidth)
        {
            // A negative width is never applied.
            if (selectedWidth < 0)
            {
                return;
            }

            // The document is told the new size before the canvas is changed.
            CraftingDocument.UpdateSize(selectedWidth, this.SelectionHeightInMm);
            if (TransformLockProportions)
            {
                OnSelectedWidthHeightChangedProportionally(selectedWidth, false);
                if (TransformIndividually)
                {
                    SelectedSvgElementCounter += 1;
                }
            }
            else
            {
                SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;
                if (selectionRectangle is IWithReplaceableSelectedSvgElements selectionRectangleWithReplace)
                {

                    // Comparing against the rectangle's current width keeps an unchanged value
                    // from adding an undo step.
                    if (selectedWidth != selectionRectangle.WidthInDmm())
                    { // only if the width has actually changed do we want to refresh the document
                        var docAtStart = this.CraftingDocument;

                        // per UndoRedoImplementation.md 
                        docAtStart.MakeAddPreUndoFunction().Invoke();
                        docAtStart.CloneElementsBeforeMutation();

                        // now, calculate new version of what's inside the selectionrectangle, and push it back into the selectionRectangle, with ReplaceSelection            
                        var objectsToModify = docAtStart.ElementsToDrawBoundedInSelectionBox().Item2;
                        selectionRectangleWithReplace.ReplaceSelection(objectsToModify);

                        // In individual mode the canvas takes the value from
                        // SelectionWidthInMmString instead of the debounced argument.
                        if (TransformIndividually)                        
                            _canvasPage.OnSetWidthOrHeightFromPanelTransformIndividually(selectionRectangle, (float)SelectionWidthInMmString, WH.width);
                        
                        else                        
                            _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, selectedWidth, WH.width);
                        
                        SelectedSvgElementCounter += 1;

                        _canvasPage.InvalidateSurface();
                        if (selectedWidth == 0.1f)
                        {
                            SelectionWidthInMmString = -15;
                        }
                        BumpSvgElementCounterAndPopulateFilmstripEtc(true); // should include undo/redo calls;  but not the actual selectionRectangle management stuff for undo/redo

                    }
                }
            }
        }
        public ICommand SelectedHeightChanged
        {
            get
            {
                return new Command(() => OnSelectedHeightChangeOnTimer((float)SelectionHeightInMm));
            }
        }

        internal void OnSelectedHeightChanged(float selectedHeight)
        {
            // A negative height is never applied.
            if (selectedHeight < 0)
            {
                return;
            }

            CraftingDocument.UpdateSize(this.SelectionWidthInMm, selectedHeight);
            if (TransformLockProportions)
            {
                OnSelectedWidthHeightChangedProportionally(selectedHeight, true);
                if (TransformIndividually)
                {
                    SelectedSvgElementCounter += 1;
                }
            }
            else
            {
                SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;
                if (selectionRectangle is IWithReplaceableSelectedSvgElements selectionRectangleWithReplace)
                {
                    // Comparing against the rectangle's current height keeps an unchanged value
                    // from adding an undo step.
                    if (selectedHeight != selectionRectangle.HeightInDmm())
                    { // only if the height has actually changed do we want to refresh the document
                        var docAtStart = this.CraftingDocument;

                        // per UndoRedoImplementation.md 
                        docAtStart.MakeAddPreUndoFunction().Invoke();
                        docAtStart.CloneElementsBeforeMutation();

                        // now, calculate new version of what's inside the selectionrectangle, and push it back into the selectionRectangle, with ReplaceSelection            
                        var objectsToModify = docAtStart.ElementsToDrawBoundedInSelectionBox().Item2;
                        selectionRectangleWithReplace.ReplaceSelection(objectsToModify);


                        // In individual mode the canvas takes the value from
                        // SelectionHeightInMmString instead of the debounced argument.
                        if (TransformIndividually)                        
                            _canvasPage.OnSetWidthOrHeightFromPanelTransformIndividually(selectionRectangle, (float)SelectionHeightInMmString, WH.height);
                        
                        else                        
                            _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, selectedHeight, WH.height);
                        
                        SelectedSvgElementCounter += 1;

                        _canvasPage.InvalidateSurface();
                        if (selectedHeight == 0.1f)
                        {
                            SelectionHeightInMmString = -15;
                        }
                        BumpSvgElementCounterAndPopulateFilmstripEtc(true); // should include undo/redo calls;  but not the actual selectionRectangle management stuff for undo/redo

                    }

                }
            }
        }

        void UpdateOtherSelectedDimensionControl(double selectionDimensionInMm, bool dimensionIsHeightNotWidth)
        {

            // if the selection rectangle exists, calculate what's going to change in the other dimension so that proportions are kept intact.
            var currentSelectionRectangle = _canvasPage.SelectionRectangle;
            if (currentSelectionRectangle != null)
            {
                var width = currentSelectionRectangle.WidthInDmm();
                var height = currentSelectionRectangle.HeightInDmm();
                // scale the other dimension, to keep aspect ratio
                if (dimensionIsHeightNotWidth)
                {
                    // if we are updating the height, guard against the current height being zero.
                    // A zero height would be indicative of there being no selected objects or of the objects having zero height.
                    if (Math.Abs(height) >= toleranceForDimensionScaling)
                    {
                        // Example: a 40 x 20 rectangle given a height of 30 shows width 40 * 30 /
                        // 20 = 60. Below the tolerance the width control is left as it is.
                        var otherDimension = width * selectionDimensionInMm / height;
                        SelectionWidthInMm = otherDimension;
                    }
                }
                else
                {
                    // if we are updating the width, guard against the current width being zero.
                    // A zero width would indicate no selected objects or zero-width objects.
                    if (Math.Abs(width) >= toleranceForDimensionScaling)
                    {
                        // Example: a 40 x 20 rectangle given a width of 60 shows height 20 * 60 /
                        // 40 = 30.
                        var otherDimension = height * selectionDimensionInMm / width;
                        SelectionHeightInMm = otherDimension;
                    }
                }

                // if we're not transforming individually, calculate the new values for percent
                if (TransformIndividually == false)
                {
                    (double newWidthPercent,double newHeightPercent) = CalculateUpdatedWidthHeightPercentages();
                    // Non-finite percentages are never written to the controls, so NaN or infinity
                    // cannot reach them.
                    if (IsGoodNumber(newWidthPercent))
                    {
                        SelectionWidthPercentage = newWidthPercent;
                    }
                    if (IsGoodNumber(newHeightPercent))
                    { 
                        SelectionHeightPercentage = newHeightPercent;
                    }
                }
            }

        }

        void OnSelectedWidthHeightChangedProportionally(float value, bool isHeightNotWidth)
        {
            if (TransformIndividually)
            {
                saveLastState();
                
                foreach (var item in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (!item.IsParentGroupType())
                    {
                        float newWidth = value;
                        // 0.1 is treated as a one-step nudge, not a target size: the element's
                        // current height or width is moved up or down by 0.1, depending on whether
                        // the minus button was pressed. On the height path this variable holds a
                        // height despite its name.
                        if (newWidth == 0.1f)
                        {
                            if (isHeightNotWidth)
                            {
                                // increase width or decrease width 
                                if (NumericControlHelper.Instance.IsMinusClicked())
                                {
                                    newWidth = item.getElementHeight() - 0.1f;
                                }
                                else
                                {
                                    newWidth = item.getElementHeight() + 0.1f;
                                }

                            }
                            else
                            {
                                if (NumericControlHelper.Instance.IsMinusClicked())
                                {
                                    newWidth = item.getElementWidth() - 0.1f;
                                }
                                else
                                {
                                    newWidth = item.getElementWidth() + 0.1f;
                                }
                            }
                        }

                        AdjustDimensionProportionally(item, newWidth, isHeightNotWidth);
                    }
                }

                // Set to 1 rather than incremented.
                SelectedSvgElementCounter = 1;
                _canvasPage.InvalidateSurface();

                IndividualSwitchToggled();
                SvgElementCounter += 1;
            }
            else
            {
                SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;
                if (selectionRectangle != null)
                {
                    if (selectionRectangle is IWithReplaceableSelectedSvgElements selectionRectangleWithReplace)
                    {
                        var selectionRectangleScale = selectionRectangle.Scale;

                        float newWidth, newHeight;
                        float oldWidth = selectionRectangle.WidthInDmm();
                        float oldHeight = selectionRectangle.HeightInDmm();

                        if (isHeightNotWidth)
                        {
                            newHeight = value;
                            // If the current height is zero, don't use any proportional calculations - set width to old width
                            newWidth = (Math.Abs(oldHeight) > toleranceForDimensionScaling)
                                     ? oldWidth * newHeight / oldHeight
                                     : oldWidth;
                        }
                        else
                        {
                            newWidth = value;
                            // If the current width is zero, don't use any proportional calculations - set height to old height
                            newHeight = (Math.Abs(oldWidth) > toleranceForDimensionScaling)
                                      ? oldHeight * newWidth / oldWidth
                                      : oldHeight;
                        }

                        // Both sides are compared, so a value equal to the current one adds no
                        // undo step.
                        if (newWidth != selectionRectangle.WidthInDmm() || newHeight != selectionRectangle.HeightInDmm())
                        { // only if the width or height has actually changed do we want to refresh the document
                            var docAtStart = this.CraftingDocument;

                            // per UndoRedoImplementation.md 
                            docAtStart.MakeAddPreUndoFunction().Invoke();
                            docAtStart.CloneElementsBeforeMutation();

                            // now, calculate new version of what's inside the selectionrectangle, and push it back into the selectionRectangle, with ReplaceSelection            
                            var objectsToModify = docAtStart.ElementsToDrawBoundedInSelectionBox().Item2;
                            selectionRectangleWithReplace.ReplaceSelection(objectsToModify);


                            // set width first and then height - - if we don't do this, then it scales just on height change,
                            // and the width control doesn't change as it ought to.
                            if (isHeightNotWidth)
                            {
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, newHeight, WH.height);
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, newWidth, WH.width);
                                // The panel is told the derived width because it was calculated
                                // here rather than typed in.
                                SelectionWidthInMm = newWidth;
                            }
                            else
                            {
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, newWidth, WH.width);
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, newHeight, WH.height);
                                SelectionHeightInMm = newHeight;
                            }

                            _canvasPage.InvalidateSurface();

                            BumpSvgElementCounterAndPopulateFilmstripEtc(true); // should include undo/redo calls;  but not the actual selectionRectangle management stuff for undo/redo

                        }

                    }
                }
            }
        }

        public void AdjustDimensionProportionally(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm, bool isHeight)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            // Get the bounding box of the element
            var bounds = selectedSvgElement.getElementBounds();
            float currentWidth = selectedSvgElement.getElementWidth();
            float currentHeight = selectedSvgElement.getElementHeight();

            // These stay 0 unless both sides are non-zero. Every path that leaves them at 0
            // returns before the scale step.
            float newWidth = 0;
            float newHeight = 0;
            float aspectRatio = 0;

            // Check that neither width nor height are zero to avoid division by zero
            if (currentHeight != 0 && currentWidth != 0)
            {
                // Calculate the original aspect ratio
                 aspectRatio = currentWidth / currentHeight;

                // Calculate the new dimensions to maintain the aspect ratio
                if (!isHeight)
                {
                    // Adjust height and width according to the new width
                    newWidth = newDimensionInMm == 0.1f ? currentWidth + 0.1f : newDimensionInMm;
                    // Example: a 40 x 20 element has ratio 2, so a new width of 30 gives height 15
                    // and scale factors of 0.75 on both axes. A width of exactly 0.1 means current
                    // width + 0.1 rather than 0.1.
                    newHeight = newWidth / aspectRatio;
                }
                else
                {
                    // Adjust width and height according to the new height
                    newHeight = newDimensionInMm == 0.1f ? currentHeight + 0.1f : newDimensionInMm;
                    newWidth = newHeight * aspectRatio;
                }
            }
            else
            {
                // Handle the case where width or height is zero.
                // In this case, one dimension is adjusted, and the other remains unchanged.
                if (currentWidth == 0 && currentHeight == 0 || currentWidth == 0 && !isHeight || currentHeight == 0 && isHeight)
                {
                    return;
                }


                if (currentWidth == 0 && isHeight)
                {                    
                    AdjustElementSize(selectedSvgElement, newDimensionInMm, true);
                    return;
                }
                if (currentHeight == 0 && !isHeight)
                {
                    AdjustElementSize(selectedSvgElement, newDimensionInMm, false);
                    return;
                }
            }

          

            // Proceed with scaling transformation if needed
            ApplyScaleTransformation(selectedSvgElement, newWidth / currentWidth, newHeight / currentHeight, bounds);
        }

        void AdjustElementSize(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm,
            bool isHeight)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            // Get the bounding box of the element
            var bounds = selectedSvgElement.getElementBounds();
            float dimension = isHeight ? bounds.Value.Height : bounds.Value.Width;
            // Only the requested axis is scaled. For example, a bounds height of 20 set to 25
            // gives 1.25 on Y and 1 on X. This divides by the bounds size, not by
            // getElementWidth/getElementHeight.
            float scale = newDimensionInMm / dimension;

            float scaleX = isHeight ? 1f : scale;
            float scaleY = isHeight ? scale : 1f;
            ApplyScaleTransformation(selectedSvgElement, scaleX, scaleY, bounds);
        }


        void ApplyScaleTransformation(ICraftingDocumentElement selectedSvgElement, float scaleX, float scaleY, SKRect? bounds)
        {
            if (selectedSvgElement == null || !bounds.HasValue)
            {
                return;
            }

            // Calculate the center of the element's bounding box
            float centerX = bounds.Value.MidX;
            float centerY = bounds.Value.MidY;
            SKPoint center = new SKPoint(centerX, centerY);

            // Create a scaling matrix that keeps the element within its bounding box
            SKMatrix translateToOrigin = SKMatrix.CreateTranslation(-center.X, -center.Y);
            SKMatrix translateFromOrigin = SKMatrix.CreateTranslation(center.X, center.Y);
            SKMatrix scaleMatrix = SKMatrix.CreateScale(scaleX, scaleY);
            // Concat(a, b) applies b first, so points are moved to the origin, scaled, then moved
            // back. The centre of the bounds stays fixed; for example, scaling by 2 about a centre
            // of (10,10) maps (12,10) to (14,10). Null bounds leave the element untouched.
            SKMatrix finalTransform = SKMatrix.Concat(translateFromOrigin, SKMatrix.Concat(scaleMatrix, translateToOrigin));

            // Apply the transformation to the element
            selectedSvgElement.TransformElement(finalTransform);
        }
           

        public (double widthInPercents, double heightInPercents) CalculateUpdatedWidthHeightPercentages()
        {
            (float originalWidth, float originalHeight) = _selectionSizeAtSelectionRectangleSet;

            // Check if the original width and height are valid (not zero)
            double widthPercent = Math.Abs(originalWidth) < toleranceForDimensionScaling ? 1.0 : this.SelectionWidthInMm / originalWidth;
            double heightPercent = Math.Abs(originalHeight) < toleranceForDimensionScaling ? 1.0 : this.SelectionHeightInMm / originalHeight;

            // Rounded to one decimal percent: a width of 48 against a baseline of 40 gives 1.2,
            // shown as 120.0, and 0.12345 is shown as 12.3.
            var widthPercentNice = Math.Round(widthPercent * 1000) / 10;
            var heightPercentNice = Math.Round(heightPercent * 1000) / 10;

            return (widthPercentNice, heightPercentNice);
        }

        public void SetupSelectionPercentage()
        {
            var selectionRectangle = _canvasPage.SelectionRectangle;
            if (selectionRectangle != null)
            {
                // This captures the baseline that later percentage calculations divide by. Without
                // a selection rectangle, both the baseline and the displayed percentages are left
                // as they were.
                _selectionSizeAtSelectionRectangleSet = (selectionRectangle.WidthInDmm(), selectionRectangle.HeightInDmm());

                this.SelectionWidthPercentage = 100;
                this.SelectionHeightPercentage = 100;
            }
        }

        public ICommand SelectionWidthPercentageCmd
        {
            get
            {
                return new Command(() => OnSelectionWidthPercentageChanged());
            }
        }

        public ICommand SelectionHeightPercentageCmd
        {
            get
            {
                return new Command(() => OnSelectionHeightPercentageChanged());
            }
        }

        static bool IsGoodNumber(double v)
        {
            // Rejects NaN and both infinities, which can appear when a size is divided by
            // something near zero.
            return !double.IsNaN(v) && !double.IsInfinity(v);
        }

        void ApplySelectionPercentageChange(double? newWidth, double? newHeight)
        {
            SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;
            if (selectionRectangle != null)
            {
                if (selectionRectangle is IWithReplaceableSelectedSvgElements selectionRectangleWithReplace)
                {
                    var docAtStart = this.CraftingDocument;

                    // per UndoRedoImplementation.md 
                    docAtStart.MakeAddPreUndoFunction().Invoke();
                    docAtStart.CloneElementsBeforeMutation();

                    // now, calculate new version of what's inside the selectionrectangle, and push it back into the selectionRectangle, with ReplaceSelection            
                    var objectsToModify = docAtStart.ElementsToDrawBoundedInSelectionBox().Item2;
                    selectionRectangleWithReplace.ReplaceSelection(objectsToModify);

                    // A null argument leaves that side untouched. When both are given, width is
                    // set before height.
                    if (newWidth != null)
                    {
                        _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, (float)newWidth.Value, WH.width);
                        this.SelectionWidthInMm = (float)newWidth.Value;
                    }
                    if (newHeight != null)
                    {
                        _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, (float)newHeight.Value, WH.height);
                        this.SelectionHeightInMm = (float)newHeight.Value;
                    }

                    _canvasPage.InvalidateSurface();

                    BumpSvgElementCounterAndPopulateFilmstripEtc(true); // should include undo/redo calls;  but not the actual selectionRectangle management stuff for undo/redo

                }
            }
        }
        /// <summary>
        /// This makes the same pair of undo calls as the group paths. It must run before any
        /// element is mutated so that one undo step restores the whole change.
        /// </summary>
        void saveLastState()
        {
            var docAtStart = this.CraftingDocument;

            // per UndoRedoImplementation.md 
            docAtStart.MakeAddPreUndoFunction().Invoke();
            docAtStart.CloneElementsBeforeMutation();
        }

    }
}
