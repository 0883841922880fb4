using Cyvarix.Crafting;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Modals;
using CraftingDocumentNS;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Mopups.PreBaked.Services;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Svg.Skia;
using System.Numerics;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel,
INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        #region Private variables
        #endregion
        #region Sibling properties

        #endregion

        #region Control related properties
        #endregion

        #region Maths/helpers
        private void BumpActiveButtonsForTouchMode()
        {
            // Map each ItemClassID to a specific CraftingTouchMode
            var touchModeByItemClassID = new Dictionary<string, CraftingTouchMode>
            {
                { Zoom_Button_Pan, CraftingTouchMode.pan },
                { Zoom_To_Rectangle, CraftingTouchMode.zoomToRectangle },
                { MenuBtn_BoxSelect, CraftingTouchMode.boxSelect },
            };

            // Handle ZoomToolbarItemSource
            var zoomItems = ZoomToolbarItemSource.Where(x => touchModeByItemClassID.ContainsKey(x.ItemClassID));
            foreach (var item in zoomItems)
            {
                var expectedTouchMode = touchModeByItemClassID[item.ItemClassID];
                // A button is active only when its mapped mode equals the current touch mode. This
                // turns off every other mapped button.
                item.IsActive = expectedTouchMode == CraftingTouchMode;
            }

            // Handle SelectionToolgroupItemSource
            if (SelectionToolgroupItemSource != null)
            {
                var selectionItems = SelectionToolgroupItemSource.Where(x => touchModeByItemClassID.ContainsKey(x.ItemClassID));
                foreach (var item in selectionItems)
                {
                    var expectedTouchMode = touchModeByItemClassID[item.ItemClassID];
                    item.IsActive = expectedTouchMode == CraftingTouchMode;

                }
            }
        }
        private void RemoveActiveButtonsForTouchMode()
        {
            // Map each ItemClassID to a specific CraftingTouchMode
            var touchModeByItemClassID = new Dictionary<string, CraftingTouchMode>
            {
                { Zoom_Button_Pan, CraftingTouchMode.pan },

            };

            // Handle ZoomToolbarItemSource
            var zoomItems = ZoomToolbarItemSource.Where(x => touchModeByItemClassID.ContainsKey(x.ItemClassID));
            foreach (var item in zoomItems)
            {
                // Only items mapped to pan are cleared. Zoom-to-rectangle and box-select keep
                // their state.
                item.IsActive = false;
            }

            // Handle SelectionToolgroupItemSource
            if (SelectionToolgroupItemSource != null)
            {
                var selectionItems = SelectionToolgroupItemSource.Where(x => touchModeByItemClassID.ContainsKey(x.ItemClassID));
                foreach (var item in selectionItems)
                {
                    item.IsActive = false;
                }
            }
        }
        /// <summary>
        /// Threshold below which a dimension counts as zero, so no division by it happens when
        /// scaling.
        /// </summary>
        private double toleranceForDimensionScaling { get { return 0.000001; } }
        #endregion

        #region Control bound properties
        public double SelectionWidthInMm
        {
            get => _selectionWidth;
            set { SetProperty(ref _selectionWidth, value); }
        }

        public double SelectionWidthPercentage
        {
            get => _selectionWidthPercentage;
            set { SetProperty(ref _selectionWidthPercentage, value); }
        }

        public double SelectionHeightInMm
        {
            get => _selectionHeight;
            set { SetProperty(ref _selectionHeight, value); }
        }

        public double SelectionHeightPercentage
        {
            get => _selectionHeightPercentage;
            set { SetProperty(ref _selectionHeightPercentage, value); }
        }
        #endregion

        #region Control bound properties (transform)

        /// <summary>
        /// Can we transform the selected object with lock proportions?
        /// </summary>
        public bool CanTransformLockProportions
        {
            get => _canTransformLockProportions;
            set { SetProperty(ref _canTransformLockProportions, value); }
        }


        /// <summary>
        /// Content of pin button in transform panel with meaning lock proportions or not when scaling the selected object
        /// </summary>
        public bool TransformLockProportions
        {
            get => _transformLockProportions;
            set
            {
                SetProperty(ref _transformLockProportions, value);
            }
        }

        /// <summary>
        /// Content of pin button in transform panel
        /// </summary>
        public bool TransformIndividually
        {
            get => _transformIndividually;
            set
            {
                SetProperty(ref _transformIndividually, value);
            }
        }

        /// <summary>
        /// Content of pin button in transform panel
        /// </summary>
        public bool TransformIndividuallySwitch
        {
            get => _transformIndividuallySwitch;
            set
            {
                SetProperty(ref _transformIndividuallySwitch, value);
            }
        }

        /// <summary>
        /// For lastUsed switch to retain previous state when multiple objects are selected
        /// </summary>
        public bool LastUsedSwitchState
        {
            get => _lastUsedSwitchState;
            set
            {
                SetProperty(ref _lastUsedSwitchState, value);
            }
        }

        public double SelectionHeightInMmString
        {
            get => _selectionHeightString;
            set { SetProperty(ref _selectionHeightString, value); }
        }

        public double SelectionWidthInMmString
        {
            get => _selectionWidthString;
            set { SetProperty(ref _selectionWidthString, value); }
        }

        public bool TransformLockObjects
        {
            get => _transformLockObjects;
            set
            {
                SetProperty(ref _transformLockObjects, value);
            }
        }

        public bool ResettransformLockObjectsSwitch
        {
            get => _resettransformLockObjectsSwitch;
            set
            {
                SetProperty(ref _resettransformLockObjectsSwitch, value);
            }
        }

        public bool EffectiveTransformLockProportions
        {
            get
            {
                // Proportional scaling needs both dimensions. If either one is within 0.000001 of
                // zero, the lock is reported off even when the pin is set.
                if (Math.Abs(SelectionWidthInMm) <= toleranceForDimensionScaling || Math.Abs(SelectionHeightInMm) <= toleranceForDimensionScaling)
                    return false;

                if (TransformLockProportions) return true;
                return false;
            }
        }

        public double TransformRotation
        {
            get => _transformRotation;
            set { SetProperty(ref _transformRotation, value); }
        }

        public void OnTransformRotationChanged()
        {
            // In individual mode TransformRotation is used as an increment for every element, not
            // as an absolute angle for the group.
            if (TransformIndividually)
            {
                saveLastState();
                foreach (var selectedSvgElement in CraftingDocument.SelectedObjectsAndGroups)
                {
                    // Elements whose parent is a group are skipped. Only top-level items are
                    // turned, each about its own centre.
                    if (selectedSvgElement.Parent.IsGroupType())
                        continue;
                    RotateIndividually(selectedSvgElement, TransformRotation);
                }
                // In individual mode no selection rectangle is rebuilt, so this counter bump and
                // the invalidate below force a redraw.
                SelectedSvgElementCounter += 1;
                _canvasPage.InvalidateSurface();
            }
            else
            {
                float rotationInRadians = (float)(TransformRotation * Math.PI / 180);
                SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;

                // rotation boxes only knows how to do rotation if it has the svg selection elements
                if (selectionRectangle is IWithReplaceableSelectedSvgElements withReplaceableSelectedSvgElements &&
                    rotationInRadians != selectionRectangle.Rotation())
                {
                    var doc = CraftingDocument;
                    // The undo snapshot must be taken before CloneElementsBeforeMutation and
                    // before the selection is replaced, or undo would restore the already rotated
                    // shapes.
                    doc.MakeAddPreUndoFunction()();
                    doc.CloneElementsBeforeMutation();
                    var (_, toolMutatedSelection) = doc.ElementsToDrawBoundedInSelectionBox();

                    // The rectangle has to hold the freshly cloned elements before the rotation is
                    // set, so the rotation lands on the mutable copies.
                    withReplaceableSelectedSvgElements.ReplaceSelection(toolMutatedSelection);

                    // Applies the rotation in radians to the rectangle that now holds the cloned
                    // elements.
                    _canvasPage.OnSetRotationFromPanel(selectionRectangle, rotationInRadians);
                    _canvasPage.InvalidateSurface();
                    // The document changed, so the filmstrip and dependent counters are refreshed.
                    BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                }
            }
            // The counter is bumped after every rotation, both individual and group, so bound
            // views refresh.
            SvgElementCounter = SvgElementCounter + 1;
        }

        /// <summary>
        /// Because modifying the textbox makes the rotation change... which then also modifies the textboax... which then also...
        /// We delay the rotation changed effect till two events later, whilst making sure that the latter event cancel the delayed event.
        /// Or, wait for the user to stop typing.
        /// </summary>
        internal void OnTransformRotationChangedOnTimer()
        {
            // Each call takes a new ticket. The timer callback only acts if no later call has
            // taken a newer ticket, so a burst of edits within 200 ms applies only the last value.
            int counter = Interlocked.Increment(ref _transformRotationCounter);
            Device.StartTimer(TimeSpan.FromMilliseconds(200),
                                () => {
                                    if (counter == _transformRotationCounter)
                                    {
                                        OnTransformRotationChanged();
                                    }
                                    // Returning false makes the timer fire once instead of
                                    // repeating every 200 ms.
                                    return false;
                                }
                            );
        }

        /// <summary>
        /// Can the current selection be resized
        /// </summary>
        public bool CanResize
        {
            get => _canResize;
            set { SetProperty(ref _canResize, value); }
        }

        /// <summary>
        /// Set rotation to multiples 45-degrees
        /// </summary>
        public ICommand Rotate45 => new Command(() => OnRotate45());

        /// <summary>
        /// Set the rotation to multiples of 90-degrees
        /// </summary>
        public ICommand Rotate90 => new Command(() => OnRotate90());


        private void OnRotateN(double increaseInDegrees)
        {
            if (TransformIndividually)
            {
                saveLastState();
                foreach (var selectedSvgElement in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (selectedSvgElement.Parent.IsGroupType())
                        continue;
                    RotateIndividually(selectedSvgElement, increaseInDegrees);
                }
                SelectedSvgElementCounter += 1;
                _canvasPage.InvalidateSurface();
            }
            else
            {
                var degToRad = Math.PI / 180.0;
                var currentRotation = TransformRotation;
                var newRotation = currentRotation + increaseInDegrees;
                // The new angle is wrapped into the -180..180 range through the radian helper. For
                // example, 170 + 45 = 215 becomes -145.
                newRotation = Cyvarix.Crafting.Embroidery.MathsHelpers.CorrectAngleInRadiansToMinusPiPlusPiRange(newRotation * degToRad, 1) / degToRad;
                TransformRotation = newRotation;
                OnTransformRotationChanged();
            }
            SvgElementCounter = SvgElementCounter + 1;
        }

        private void OnRotate45()
        {
            OnRotateN(45);
        }

        public void RotateIndividually(ICraftingDocumentElement selectedSvgElement, double increaseInDegree)
        {
            if (selectedSvgElement == null)
                return;

            var elementBound = selectedSvgElement.getElementBounds();
            var midX = elementBound!.Value.MidX;
            var midY = elementBound.Value.MidY;

            var ptMid = new SKPoint(midX, midY);

            // Rotation is about the element's own bounding-box centre, with degrees converted to
            // radians. For example, 90 becomes about 1.5708.
            var rotation = SKMatrix.CreateRotation((float)(increaseInDegree * Math.PI / 180), ptMid.X, ptMid.Y);

            selectedSvgElement.TransformElement(rotation);
        }

        private void OnRotate90()
        {
            OnRotateN(90);
        }

        /// <summary>
        /// Flip horizontally
        /// </summary>
        public ICommand FlipLeftRight => new Command(() => OnFlipLeftRight());

        /// <summary>
        /// Flip vertically
        /// </summary>
        public ICommand FlipUpDown => new Command(() => OnFlipUpDown());

        private void OnFlipGeneric(Func<SKPoint, SKMatrix> makeFlipMatrix, Func<double, double> MakeNewRotationInDegrees)
        {
            if (_canvasPage.SelectionRectangle != null)
            {
                SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;

                // Calculate the bounds and the middle point of the bounds
                var selectedBounds = selectionRectangle.Bounds;
                var ptMidBounds = new SKPoint(selectedBounds.MidX, selectedBounds.MidY);

                // Calculate so manual inverse that we can map the mid-point, to use as an anchor to restore its use
                if (selectionRectangle.Matrix.TryInvert(out SKMatrix matrixInverse))
                {
                    var ptMidAfterInvertingRotationMatrix = matrixInverse.MapPoint(ptMidBounds.X, ptMidBounds.Y);

                    // Get the document being operated on.
                    var doc = CraftingDocument;
                    // The pre-undo snapshot is taken before the elements are cloned and mutated,
                    // so undo restores the state before the flip.
                    doc.MakeAddPreUndoFunction()();
                    doc.CloneElementsBeforeMutation();

                    // Calculate the flip matrix to use to flip the objects
                    var flippedMatrix = makeFlipMatrix(ptMidBounds);

                    {
                        // Apply the flipping matrix to the elements
                        foreach (var selectedElement in doc.SelectedObjects)
                        {
                            // In group mode only SelectedObjects are mirrored, all with the same
                            // matrix about the shared centre.
                            selectedElement.TransformElement(flippedMatrix);
                        }
                    }

                    // Now adjust the rotation so that is visually is correct
                    var rotationInDegree = 180.0 / Math.PI;
                    var oldRotationInDegrees = selectionRectangle.Rotation() * rotationInDegree;
                    // The helper returns the absolute rotation the box should have after the flip.
                    // Subtracting the old rotation gives the delta that AdjustRotation expects.
                    // Left-right with old 30° gives -30, a delta of -60. Up-down with old 30°
                    // gives 150, a delta of 120.
                    var newRotationInDegrees = MakeNewRotationInDegrees(oldRotationInDegrees) - oldRotationInDegrees;

                    selectionRectangle.AdjustRotation((float)(newRotationInDegrees / rotationInDegree));
                    var ptMidAfterTransformingRotationMatrix = selectionRectangle.Matrix.MapPoint(ptMidAfterInvertingRotationMatrix.X, ptMidAfterInvertingRotationMatrix.Y);

                    // correct for the changes in mid-point introduced in the selection rectangle
                    float diffX = ptMidBounds.X - ptMidAfterTransformingRotationMatrix.X;
                    float diffY = ptMidBounds.Y - ptMidAfterTransformingRotationMatrix.Y;
                    selectionRectangle.AdjustTranslate(diffX, diffY);

                    // prepare UI for the adjustment
                    TransformRotation = Math.Round(selectionRectangle.Rotation() * rotationInDegree, 1);

                    // Replace the selection with the new, transformed elements
                    if (selectionRectangle is IWithReplaceableSelectedSvgElements withReplaceableSelectedSvgElements)
                    {
                        // The flipped clones replace the rectangle's contents so later transforms
                        // act on them.
                        var (_, toolMutatedSelection) = doc.ElementsToDrawBoundedInSelectionBox();

                        withReplaceableSelectedSvgElements.ReplaceSelection(toolMutatedSelection);
                    }

                    BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                }
            }
        }

        /// <summary>
        /// Flip individually
        /// </summary>
        /// <param name="selectedSvgElement"></param>
        public void FlipElementIndividually(ICraftingDocumentElement selectedSvgElement, int pos)
        {
            if (selectedSvgElement == null)
                return;

            // We need to find the mid point of the shape, rotate it "into world space", flip it in world space, and then rotate it back to object space
            var elementBound = selectedSvgElement.getElementBounds();
            var midX = elementBound!.Value.MidX;
            var midY = elementBound.Value.MidY;

            var ptMid = new SKPoint(midX, midY);
            var translateBack = SKMatrix.CreateTranslation(-ptMid.X, -ptMid.Y);
            var translateTo = SKMatrix.CreateTranslation(ptMid.X, ptMid.Y);

            // pos 0 mirrors left-right. Any other value mirrors up-down.
            var flipMatrix = pos == 0 ? SKMatrix.CreateScale(-1, 1) : SKMatrix.CreateScale(1, -1);
            // Concat applies the right-hand matrix first: move the centre to the origin, mirror,
            // then move back. With centre x=50, a point at x=60 becomes 10, then -10, then 40.
            var flipAroundMidMatrix = SKMatrix.Concat(translateTo, SKMatrix.Concat(flipMatrix, translateBack));

            selectedSvgElement.TransformElement(flipAroundMidMatrix);
        }

        private void OnFlipLeftRight()
        {
            if (TransformIndividually)
            {
                saveLastState();
                foreach (var selectedSvgElement in CraftingDocument.SelectedObjectsAndGroups)
                {
                    // Children of groups are skipped, so each top-level item is flipped once about
                    // its own centre.
                    if (selectedSvgElement.IsParentGroupType())
                        continue;
                    FlipElementIndividually(selectedSvgElement, 0);
                }
                SelectedSvgElementCounter += 1;
                _canvasPage.InvalidateSurface();
            }
            else
            {
                Func<SKPoint, SKMatrix> makeFlipMatrix = (SKPoint ptMid) =>
                {
                    var translateBack = SKMatrix.CreateTranslation(-ptMid.X, 0);
                    // Built in application order with PostConcat: shift by -midX, mirror X, shift
                    // back. This mirrors about the selection's vertical centre line and leaves Y
                    // unchanged.
                    translateBack = translateBack.PostConcat(SKMatrix.CreateScale(-1, 1));
                    return translateBack.PostConcat(SKMatrix.CreateTranslation(ptMid.X, 0));
                };

                OnFlipGeneric(makeFlipMatrix, (double oldRotationInDegrees) => -oldRotationInDegrees);
            }
            SvgElementCounter = SvgElementCounter + 1;
        }

        private void OnFlipUpDown()
        {
            if (TransformIndividually)
            {
                saveLastState();
                foreach (var selectedSvgElement in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (selectedSvgElement.IsParentGroupType())
                        continue;
                    FlipElementIndividually(selectedSvgElement, 1);
                }
                SelectedSvgElementCounter += 1;
                _canvasPage.InvalidateSurface();
            }
            else
            {
                Func<SKPoint, SKMatrix> makeFlipMatrix = (SKPoint ptMid) =>
                {
                    var flipped = SKMatrix.CreateTranslation(0, -ptMid.Y);
                    // Same pattern on the Y axis. It mirrors about the selection's horizontal
                    // centre line and leaves X unchanged.
                    flipped = flipped.PostConcat(SKMatrix.CreateScale(1, -1));
                    return flipped.PostConcat(SKMatrix.CreateTranslation(0, ptMid.Y));
                };
                OnFlipGeneric(makeFlipMatrix, (double oldRotationInDegrees) => 180 - oldRotationInDegrees);
            }
            SvgElementCounter = SvgElementCounter + 1;
        }
        /// <summary>
        /// In individual mode the per-element field feeds the change. Otherwise the group width is
        /// used.
        /// </summary>
        public ICommand SelectionWidthChangedCmd => new Command(() => OnSelectedWidthChangeOnTimer(TransformIndividually ? SelectionWidthInMmString : SelectionWidthInMm));
        public void OnSelectedWidthChangeOnTimer(double selectedWidth)
        {
            // Debounce ticket for width edits. The preview updates below run at once, but the
            // document change waits for the timer and is dropped if another width edit arrives
            // first.
            int counter = Interlocked.Increment(ref _selectedWidthChangedCounter);
            if (TransformIndividually)
            {
                // Per-element percentages are prepared before the preview values are computed.
                SetupSelectionPercentage();
            }
            if (TransformLockProportions)
            {
                UpdateOtherSelectedDimensionControl(selectedWidth, false);
            }
            else
            {
                (double percentageWidth, double percentageHeight) = CalculateUpdatedWidthHeightPercentages();
                SelectionWidthPercentage = percentageWidth;
                SelectionHeightPercentage = percentageHeight;
            }
            Device.StartTimer(TimeSpan.FromMilliseconds(200),
                                       () => {
                                           // Only the newest width edit reaches the document.
                                           // Earlier pending timers see a stale ticket and do
                                           // nothing.
                                           if (counter == _selectedWidthChangedCounter)
                                           {
                                               OnSelectedWidthChanged((float)selectedWidth);
                                           }
                                           return false;
                                       }
                           );
        }
        /// <summary>
        /// In individual mode the per-element field feeds the change. Otherwise the group height is
        /// used.
        /// </summary>
        public ICommand SelectionHeightChangedCmd => new Command(() => OnSelectedHeightChangeOnTimer(TransformIndividually ? SelectionHeightInMmString : SelectionHeightInMm));
        internal void OnSelectedHeightChangeOnTimer(double selectedHeight)
        {
            // Debounce ticket for height edits, kept apart from the width counter so a height edit
            // never cancels a pending width change.
            int counter = Interlocked.Increment(ref _selectedHeightChangedCounter);
            if (TransformIndividually)
            {
                // Per-element percentages are prepared before the preview values are computed.
                SetupSelectionPercentage();
            }
            if (TransformLockProportions)
            {
                UpdateOtherSelectedDimensionControl(selectedHeight, true);

            }
            else
            {
                (double percentageWidth, double percentageHeight) = CalculateUpdatedWidthHeightPercentages();
                SelectionWidthPercentage = percentageWidth;
                SelectionHeightPercentage = percentageHeight;
            }
            Device.StartTimer(TimeSpan.FromMilliseconds(200),
                                       () => {
                                           // Only the newest height edit reaches the document.
                                           // Earlier pending timers see a stale ticket and do
                                           // nothing.
                                           if (counter == _selectedHeightChangedCounter)
                                           {
                                               OnSelectedHeightChanged((float)selectedHeight);
                                           }
                                           return false;
                                       }
                           );
        }

        public System.Windows.Input.ICommand SelectedWidthChanged => new Command
            (
                () => OnSelectedWidthChangeOnTimer((float)SelectionWidthInMm)
            );

        internal void OnSelectedWidthChanged(float selectedWidth)
        {
            // Negative widths are ignored. Zero still passes on to the document.
            if (selectedWidth < 0)
                return;
            // The document size is updated before the canvas. The height passed in is the one
            // currently shown in the panel.
            CraftingDocument.UpdateSize(selectedWidth, SelectionHeightInMm);

            if (TransformLockProportions)
            {
                // With the lock on, the width change goes through the proportional path, which
                // also updates the height.
                OnSelectedWidthHeightChangedProportionally(selectedWidth, false);
                if (TransformIndividually)
                    SelectedSvgElementCounter += 1;

            }
            else if (_canvasPage.SelectionRectangle is SvgSelectionRectangle selectionRectangle
                && selectionRectangle is IWithReplaceableSelectedSvgElements withReplaceableSelectedSvgElements)
            {
                // prevent creating undos if they do not really do anything...
                if (selectedWidth != selectionRectangle.WidthInDmm())
                {
                    var doc = CraftingDocument;
                    doc.MakeAddPreUndoFunction()();
                    doc.CloneElementsBeforeMutation();
                    var (_, toolMutatedSelection) = doc.ElementsToDrawBoundedInSelectionBox();

                    withReplaceableSelectedSvgElements.ReplaceSelection(toolMutatedSelection);
                    if (TransformIndividually)
                    {
                        // In individual mode the per-element field value is applied, not the group
                        // value passed in.
                        _canvasPage.OnSetWidthOrHeightFromPanelTransformIndividually(selectionRectangle, (float)SelectionWidthInMmString, WH.width);
                    }
                    else
                    {
                        _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, selectedWidth, WH.width);
                    }
                    // The counter bump forces the selection rectangle to be redrawn around the
                    // replaced contents.
                    SelectedSvgElementCounter += 1; // force it to draw the selection rectangle again - we have replaced the contents
                    _canvasPage.InvalidateSurface();
                    if (selectedWidth == 0.1f)
                    {
                        SelectionWidthInMmString = -15;
                    }
                    BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                }
            }
        }

        /// <summary>
        /// Command to change selected height of the shape: from adjusting width or typing it in
        /// </summary>
        public System.Windows.Input.ICommand SelectedHeightChanged => new Command
            (
                () => OnSelectedHeightChangeOnTimer((float)SelectionHeightInMm)
            );

        internal void OnSelectedHeightChanged(float selectedHeight)
        {
            // Negative heights are ignored. Zero still passes on to the document.
            if (selectedHeight < 0)
                return;
            // The document size is updated before the canvas. The width passed in is the one
            // currently shown in the panel.
            CraftingDocument.UpdateSize(SelectionWidthInMm, selectedHeight);

            if (TransformLockProportions)
            {
                // With the lock on, the height change goes through the proportional path, which
                // also updates the width.
                OnSelectedWidthHeightChangedProportionally(selectedHeight, true);
                if (TransformIndividually)
                    SelectedSvgElementCounter += 1;
            }
            else if (_canvasPage.SelectionRectangle is SvgSelectionRectangle selectionRectangle
                && selectionRectangle is IWithReplaceableSelectedSvgElements withReplaceableSelectedSvgElements)
            {
                // An undo entry is made only when the height really differs from the current
                // selection height.
                if (selectedHeight != selectionRectangle.HeightInDmm())
                {
                    var doc = CraftingDocument;
                    doc.MakeAddPreUndoFunction()();
                    doc.CloneElementsBeforeMutation();
                    var (_, toolMutatedSelection) = doc.ElementsToDrawBoundedInSelectionBox();

                    withReplaceableSelectedSvgElements.ReplaceSelection(toolMutatedSelection);
                    if (TransformIndividually)
                    {
                        // In individual mode the per-element field value is applied, not the group
                        // value passed in.
                        _canvasPage.OnSetWidthOrHeightFromPanelTransformIndividually(selectionRectangle, (float)SelectionHeightInMmString, WH.height);
                    }
                    else
                    {
                        _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, selectedHeight, WH.height);
                    }
                    SelectedSvgElementCounter += 1; // force it to draw the selection rectangle again - we have replaced the contents
                    _canvasPage.InvalidateSurface();
                    if (selectedHeight == 0.1f)
                    {
                        SelectionHeightInMmString = -15;
                    }
                    BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                }

            }
        }

        private void UpdateOtherSelectedDimensionControl(double selectionDimensionInMm, bool dimensionIsHeightNotWidth)
        {
            SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;
            if (selectionRectangle != null)
            {
                var originalWidth = selectionRectangle.WidthInDmm();
                var originalHeight = selectionRectangle.HeightInDmm();
                if (dimensionIsHeightNotWidth)
                {
                    // When the original height is near zero the width field is left unchanged, so
                    // no division by zero takes place.
                    if (Math.Abs(originalHeight) >= toleranceForDimensionScaling)
                    {
                        // Keeps the aspect ratio. With a 40 x 20 selection and a typed height of
                        // 30, the width becomes 40 * 30 / 20 = 60.
                        double width = originalWidth * selectionDimensionInMm / originalHeight;
                        SelectionWidthInMm = width;
                    }
                }
                else
                {
                    if (Math.Abs(originalWidth) >= toleranceForDimensionScaling)
                    {
                        double height = originalHeight * selectionDimensionInMm / originalWidth;
                        SelectionHeightInMm = height;
                    }
                }

                // In individual mode the percentages are set up elsewhere, so they are not
                // recalculated here.
                if (!TransformIndividually)
                {
                    (double percentageWidth, double percentageHeight) = CalculateUpdatedWidthHeightPercentages();
                    // Percentages are written only when they are valid numbers, so a zero-sized
                    // selection never shows a bad value.
                    if (IsGoodNumber(percentageWidth))
                        SelectionWidthPercentage = percentageWidth;
                    if (IsGoodNumber(percentageHeight))
                        SelectionHeightPercentage = percentageHeight;
                }
            }
        }



        /// <summary>
        /// When either width or height is modified, the other is increased or decreased proportionally 
        /// </summary>
        /// <param name="value">the modified value</param>
        /// <param name="isHeightNotWidth">true if height modified, false if width modified</param>
        private void OnSelectedWidthHeightChangedProportionally(float value, bool isHeightNotWidth)
        {
            if (TransformIndividually)
            {
                // Saves the pre-change state first so the whole per-element batch can be undone as
                // one step.
                saveLastState();
                // Each top-level element is scaled about its own centre, so the elements keep
                // their positions relative to each other.
                foreach (ICraftingDocumentElement selectedSvgElement in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (selectedSvgElement.IsParentGroupType())
                        continue;
                    var actualValue = value;
                    // A value of exactly 0.1f is treated as a one-step nudge of the element's own
                    // size, not as a target size. The minus button state picks the direction: a 30
                    // mm element becomes 29.9 or 30.1.
                    if (actualValue == 0.1f)
                    {
                        // Scenario: last change from way higher than 0.1
                        // i.e: 54.814849 -> 0.900000 -> 0.000000 -> 0.100000  -> 0.000000
                        // End value constant
                        if (isHeightNotWidth)
                        {
                            if (NumericControlHelper.Instance.IsMinusClicked())
                            {
                                actualValue = selectedSvgElement.getElementHeight() - 0.1f;
                            }
                            else
                            {
                                actualValue = selectedSvgElement.getElementHeight() + 0.1f;
                            }
                        }
                        else
                        {
                            if (NumericControlHelper.Instance.IsMinusClicked())
                            {
                                actualValue = selectedSvgElement.getElementWidth() - 0.1f;
                            }
                            else
                            {
                                actualValue = selectedSvgElement.getElementWidth() + 0.1f;
                            }
                        }

                    }
                    AdjustDimensionProportionally(selectedSvgElement, (float)actualValue, isHeightNotWidth);
                }
                SelectedSvgElementCounter = 1; // force it to draw the selection rectangle again - we have replaced the contents
                _canvasPage.InvalidateSurface();
                // Refreshes the individual-mode panel state after the per-element resize.
                IndividualSwitchToggled();
                SvgElementCounter = SvgElementCounter + 1;
            }
            else
            {
                SvgSelectionRectangle selectionRectangle = _canvasPage.SelectionRectangle;
                if (selectionRectangle != null)
                {
                    if (selectionRectangle is IWithReplaceableSelectedSvgElements withReplaceableSelectedSvgElements)
                    {
                        float scale = selectionRectangle.ScaleX;
                        var origWidth = selectionRectangle.WidthInDmm();
                        var origHeight = selectionRectangle.HeightInDmm();
                        float width, height;
                        if (isHeightNotWidth)
                        {
                            height = value;
                            // When the other side is near zero there is no ratio to keep, so only
                            // the edited side changes. For example, 0 x 20 with width 5 stays at 0
                            // height.
                            width = (Math.Abs(origHeight) > toleranceForDimensionScaling) ? (origWidth * height) / origHeight : origWidth;
                        }
                        else
                        {
                            width = value;
                            height = (Math.Abs(origWidth) > toleranceForDimensionScaling) ? (origHeight * width) / origWidth : origHeight;
                        }

                        //we need to make this check since (width * scale) != (selectionRectangle.Bounds.Width)
                        if (width != selectionRectangle.WidthInDmm() || height != selectionRectangle.HeightInDmm())
                        {
                            var doc = CraftingDocument;
                            doc.MakeAddPreUndoFunction()();
                            doc.CloneElementsBeforeMutation();
                            var (_, toolMutatedSelection) = doc.ElementsToDrawBoundedInSelectionBox();

                            withReplaceableSelectedSvgElements.ReplaceSelection(toolMutatedSelection);

                            // Use the proper function based on the isHeightNotWidth flag
                            if (isHeightNotWidth)
                            {
                                // The edited dimension is applied first and the derived one
                                // second. Only the derived value is pushed back to the panel,
                                // since the edited one already holds the user's input.
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, height, WH.height);
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, width, WH.width);
                                SelectionWidthInMm = width;
                            }
                            else
                            {
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, width, WH.width);
                                _canvasPage.OnSetWidthOrHeightFromPanel(selectionRectangle, height, WH.height);
                                SelectionHeightInMm = height;
                            }
                            _canvasPage.InvalidateSurface();
                            BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                        }


                    }
                }

            }
        }



        /// <summary>
        /// Adjust the width and height of the selected Object proportionally.
        /// If only one of width and height of the selected object is zero, only the other one is resized.
        /// </summary>
        /// <param name="selectedSvgElement"></param> Selected Object.
        /// <param name="newDimensionInMm"></param> Modified value of height or width.
        /// <param name="isHeight"></param> It will be true if value is height
        public void AdjustDimensionProportionally(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm, bool isHeight)
        {
            // Ensure selectedSvgElement is not null
            if (selectedSvgElement == null) return;

            // Retrieve the bounds of the selected element
            var elementBounds = selectedSvgElement.getElementBounds();
            var originalWidth = selectedSvgElement.getElementWidth();
            var originalHeight = selectedSvgElement.getElementHeight();

            // Variables to store the new width and height dimensions
            float newWidth = 0, newHeight = 0;
            float aspectRatio = 0;

            // Check if both originalWidth and originalHeight are non-zero
            if (originalHeight != 0 && originalWidth != 0)
            {
                // The ratio is taken from the element's current size. For example, 40 x 20 gives
                // 2, so a new width of 10 gives a height of 5.
                aspectRatio = originalWidth / originalHeight;

                // Calculate the new width and height based on whether the new dimension is height or width
                if (!isHeight)
                {
                    // The 0.1f nudge case again: a width of 40 becomes 40.1, and the height
                    // follows as 20.05.
                    newWidth = newDimensionInMm == 0.1f ? originalWidth + 0.1f : newDimensionInMm;
                    newHeight = newWidth / aspectRatio;
                }
                else
                {
                    newHeight = newDimensionInMm == 0.1f ? originalHeight + 0.1f : newDimensionInMm;
                    newWidth = newHeight * aspectRatio;
                }
            }
            else
            {
                // Nothing to scale if both are zero or if the modified dimension is the zero one
                if (originalWidth == 0 && originalHeight == 0 || (originalWidth == 0 && !isHeight || originalHeight == 0 && isHeight))
                    return;

                // A zero-width element is a vertical line. Only its height is scaled and its width
                // stays 0.
                if (originalWidth == 0 && isHeight)
                {
                    // If original width is zero and new dimension is height, adjust height
                    AdjustElementSize(selectedSvgElement, newDimensionInMm, true);
                    return;
                }
                if (originalHeight == 0 && !isHeight)
                {
                    // If original height is zero and new dimension is width, adjust width
                    AdjustElementSize(selectedSvgElement, newDimensionInMm, false);
                    return;
                }
            }

            // Apply the scaling transformation to the selected element
            ApplyScaleTransformation(selectedSvgElement, newWidth / originalWidth, newHeight / originalHeight, elementBounds);
        }


        /// <summary>
        /// Adjusts the size (width or height) of a single selected element proportionally when its width or height is zero.
        /// </summary>
        /// <param name="selectedSvgElement">The Svg element whose size is to be adjusted.</param>
        /// <param name="newDimensionInMm">The new dimension (width or height) in millimeters.</param>
        /// <param name="isHeight">Indicates whether the new dimension is height (true) or width (false).</param>
        private void AdjustElementSize(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm, bool isHeight)
        {
            // Ensure selectedSvgElement is not null
            if (selectedSvgElement == null) return;

            // Retrieve the bounds of the selected element
            var elementBounds = selectedSvgElement.getElementBounds();

            // Calculate the scaling factor based on the new dimension
            var scaleFactor = newDimensionInMm / (isHeight ? elementBounds.Value.Height : elementBounds.Value.Width);
            var scaleX = isHeight ? 1 : scaleFactor;
            var scaleY = isHeight ? scaleFactor : 1;

            // Apply the scaling transformation to the selected element
            ApplyScaleTransformation(selectedSvgElement, scaleX, scaleY, elementBounds);
        }

        /// <summary>
        /// Applies a scaling transformation to an Svg element based on the provided scale factors and element bounds.
        /// </summary>
        /// <param name="selectedSvgElement">Selected Svg element</param>
        /// <param name="scaleX">The scaling factor along the x-axis.</param>
        /// <param name="scaleY">The scaling factor along the y-axis.</param>
        /// <param name="bounds">The bounds of the element to be transformed.</param>
        private void ApplyScaleTransformation(ICraftingDocumentElement selectedSvgElement, float scaleX, float scaleY, SKRect? bounds)
        {
            // Ensure selectedSvgElement and bounds are not null, and bounds has a value
            if (selectedSvgElement == null || !bounds.HasValue) return;

            // Calculate the midpoint of the element's bounds
            var midX = bounds.Value.MidX;
            var midY = bounds.Value.MidY;
            var ptMid = new SKPoint(midX, midY);

            // Create transformation matrices for translation and scaling
            var translateBack = SKMatrix.CreateTranslation(-ptMid.X, -ptMid.Y);
            var translateTo = SKMatrix.CreateTranslation(ptMid.X, ptMid.Y);
            var scaleMatrix = SKMatrix.CreateScale(scaleX, scaleY);

            // Concatenate the transformations to resize the element around its midpoint
            var resizeMatrix = SKMatrix.Concat(translateTo, SKMatrix.Concat(scaleMatrix, translateBack));

            // Apply the combined transformation matrix to the selected element
            selectedSvgElement.TransformElement(resizeMatrix);
        }
        #endregion

    }
}
