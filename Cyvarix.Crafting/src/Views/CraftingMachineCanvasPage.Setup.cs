using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views
{
    public partial class CraftingMachineCanvasPage : ContentPage
    {
        private readonly List<Action<(SKPaintSurfaceEventArgs, SKMatrix)>> _prePaintTempHandler = [];
        private ScrollbarParams _scrollbarParams = new();
        private readonly float _displayDensity = 1.0f;
        private bool isTopmenuEnabled = true;
        private DateTime menuOrKeyEventStartTime = DateTime.Now;
        public TouchEventsSanitizer TouchEventsSanitizer { get; } = new TouchEventsSanitizer();

        #region Top menu 
        private readonly PinchGestureRecognizer _pinchGestureRecognizer = new();
        private int _onAppearingCounter = 1;
        #endregion

        [Obsolete]
        public CraftingMachineCanvasPage(CraftingMachineCanvasPageViewModel vm, II18n i18n, IWalkthroughPreference walkthroughPreference)
        {
            try
            {
                // Density is read again further down. The second read is the value the later
                // screen-size division uses.
                _displayDensity = (float)DeviceDisplay.MainDisplayInfo.Density;
                _i18n = i18n;
                _walkThroughPreference = walkthroughPreference;
                BindingContext = vm;

                InitializeComponent();
                ViewModel.TriggerCoachMarksEvent += ViewModel_TriggerCoachMarksEvent;

                // While the coach mark is visible the toolbar ignores input, because its
                // InputTransparent follows the coach mark's IsVisible.
                toolBar.SetBinding(VisualElement.InputTransparentProperty, new Binding("IsVisible", BindingMode.Default, null, null, null, coachmark));

                toolBar.ToolBarViewCoachMarkIndexChanged += ToolBar_ToolBarViewCoachMarkIndexChanged;

                FilmStripControl.FilmstripCoachMarkIndexChanged += FilmStripControl_FilmstripCoachMarkIndexChanged;
                topLeftBar.TopLeftBarCoachmarksIndexChanged += TopLeftBar_TopLeftBarCoachmarksIndexChanged;

                right_bar_view.SizeChanged += Right_bar_view_SizeChanged;
                topLeftBar.SizeChanged += TopLeftBar_SizeChanged;

                // Pinch zoom is attached only on Mac Catalyst. On Windows, zoom comes from the
                // mouse wheel hooked up in OnHandlerChanged.
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                    AddGestures();
                }
                InitializeTouchEventsSanitizer();
                var displayInfo = DeviceDisplay.MainDisplayInfo;
                _displayDensity = (float)displayInfo.Density;

                // Screen size is kept in device-independent units, e.g. 2880 px at density 2 gives
                // 1440.
                _screenWidth = displayInfo.Width / _displayDensity;
                _screenHeight = displayInfo.Height / _displayDensity;
                _zoomCenter = new()
                {
                    CraftingMachineCanvasPageWeak = new(this),
                    TranslateDrawMatrix = (float dx, float dy) => {
                        if (BindingContext is CraftingMachineCanvasPageViewModel v)
                        {
                            // The translation is post-concatenated, so it applies after the
                            // existing scale and moves the view in screen pixels.
                            v.DrawMatrix = v.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(dx, dy));
                        }
                    }
                };

                WeakReferenceMessenger.Default.Register<string>(recipient: this, handler: (recipient, message) =>
                {
                    // Message names are matched without regard to case.
                    switch (message.ToLower())
                    {
                        case "attachtopmenu":
                            // Repeated attach requests within one second of the last attach are
                            // dropped, so a burst of messages rebuilds the menu only once.
                            if ((lastExecutionTime.HasValue && (DateTime.Now - lastExecutionTime.Value).TotalSeconds <= 1))
                            {
                                return;
                            }
                            // The menu is cleared before a rebuild so menu items are not added
                            // twice.
                            if (MenuBarItems.Count > 0)
                            {
                                RemoveTopMenu();
                            }
                            InitializeTopMenu();
                            isTopmenuEnabled = true;
                            lastExecutionTime = DateTime.Now;
                            break;
                        // Detaching clears the menu bar and also marks the top menu disabled. The
                        // disable message only sets the flag and leaves the items in place.
                        case "detachtopmenu":
                            RemoveTopMenu();
                            isTopmenuEnabled = false;
                            break;
                        case "disabletopmenu":
                            isTopmenuEnabled = false;
                            break;
                        case "enabletopmenu":
                            isTopmenuEnabled = true;
                            break;
                        case "exit":
                            vm.OnHomeAction();
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in CraftingMachineCanvasPage " + ex.Message);
            }
        }

        private void ViewModel_TriggerCoachMarksEvent(object sender, EventArgs e)
        {
            _walkThroughPreference.CraftingCanvasWalkthrough = false;
            LoadCoachmarks();
        }

        private void Grid_ScrollWheelChanged(object sender, MR.Gestures.ScrollWheelEventArgs e)
        {
        }

        #region Overrides  
        [Obsolete]
        private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            try
            {
                // Only a pop toward the home page is handled here. A swipe back while go-back was
                // not pressed is turned into the home action and the pop is cancelled.
                if (e.Source == ShellNavigationSource.Pop)
                {
                    string target = e.Target?.Location?.ToString();
                    if (!string.IsNullOrEmpty(target) && target.ToLower().EndsWith("craftingmachinehomepage"))
                    {
                        if (ViewModel != null && !ViewModel.IsGoBackPressed)
                        {
                            Console.WriteLine("::==> Swipe back detected");
                            ViewModel.OnHomeButtonClickCommand(false);
                            e.Cancel();
                        }
                        else
                        {
                            // Once go-back has been pressed, the pop goes through and this handler
                            // unhooks itself so later navigations are not intercepted.
                            Shell.Current.Navigating -= Current_Navigating;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Back is always consumed and sent to the home action. The base behaviour runs
                // only when that throws.
                ViewModel.OnHomeButtonClickCommand(false);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in OnBackButtonPressed Method " + ex.Message);
                return base.OnBackButtonPressed();
            }
        }
        #endregion

        #region General properties 

        private CraftingMachineCanvasPageViewModel ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;
        #endregion

        #region Setup before-appearing



        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
            {
                // A handler is added on every binding context change, and the page registers
                // itself on the view model.
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
                ViewModel._canvasPage = this;
                BumpViewModelHasSelection();
            }
        }
        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
#if WINDOWS
            // The cast assumes the Windows SkiaSharp canvas. On any other platform nativeCanvas is
            // null.
            var nativeCanvas = CanvasView.Handler.PlatformView as SkiaSharp.Views.Windows.SKXamlCanvas;
            nativeCanvas.PointerWheelChanged += (s, e) =>
            {
                int mouseDelta = e.GetCurrentPoint(nativeCanvas).Properties.MouseWheelDelta;
                if (mouseDelta != 0)
                {
                    // Any non-zero wheel delta is marked handled, so the canvas does not scroll as
                    // well as zoom. Up zooms in and down zooms out by one step, whatever the size
                    // of the delta.
                    e.Handled = true;
                    if (mouseDelta > 0)
                    {
                        ViewModel.OnZoomIn();
                    }
                    else
                    {
                        ViewModel.OnZoomOut();
                    }
                }
            };
#endif
        }
        #endregion

        #region Drawing code

        private void DrawScrollbars(SKCanvas canvas, SKMatrix mtx)
        {
            // Prepare
            CraftingScrollbar cs;
            // Nothing is drawn unless a scrollbar is made for this canvas and matrix.
            if (!MakeScrollbarIfDesktop(canvas, mtx, out cs))
            {
                return;
            }
            float scale = (float)DeviceDisplay.MainDisplayInfo.Density;
            // paint scrollbars that exist and need to be visible
            foreach (var tuple in new[] {
                        (cs.HorizontalScrollerRects(CanvasView, _scrollbarParams.xpos), cs.HasHorizontalScroller),
                        (cs.VerticalScrollerRects(CanvasView, _scrollbarParams.ypos), cs.HasVerticalScroller) }
                        .Select((x, i) => (x, i)))
            {
                var (e, hasScroller) = tuple.x;
                if (!hasScroller)
                {
                    continue;
                }
                // The track is ordered ahead of the thumb so the thumb is always painted on top of
                // it.
                foreach (var (item, i) in e.Select((item, i) => (item, i)).OrderBy(x => x.item.kind != CraftingScrollbar.ScrollerKind.scrollBounds))
                {
                    var (iMinX, iMinY, iMaxX, iMaxY, kind) = item;
                    switch (kind)
                    {
                        case CraftingScrollbar.ScrollerKind.scrollBounds:
                            // A fully transparent track colour skips the fill call altogether.
                            if (cs.ScrollFillColor.Alpha > 0)
                            {
                                canvas.DrawRect(iMinX, iMinY, iMaxX - iMinX, iMaxY - iMinY, new SKPaint()
                                {
                                    IsAntialias = true,
                                    Style = SKPaintStyle.Fill,
                                    Color = cs.ScrollFillColor
                                });
                            }
                            break;
                        case CraftingScrollbar.ScrollerKind.scrollThumb:
                            // The thumb gets a fill pass and then a stroke pass. Stroke width and
                            // corner radius are multiplied by display density, so density 2 gives
                            // a 1 px outline and 12 px corners.
                            foreach (var paint in new SKPaint[] {
                                        new SKPaint() {
                                            IsAntialias = true,
                                            Style = SKPaintStyle.Fill,
                                            Color = cs.ThumbFillColor,
                                        },
                                        new SKPaint() {
                                            IsAntialias = true,
                                            Style = SKPaintStyle.Stroke,
                                            Color = cs.ThumbStrokeColor,
                                            StrokeWidth = .5f*scale
                                            }
                                        })
                            {
                                canvas.DrawRoundRect(iMinX, iMinY, iMaxX - iMinX, iMaxY - iMinY, 6*scale, 6*scale, paint);
                            }
                            break;
                    }
                }
            }
        }

        #endregion


        #region Changes to redraw

        private void RedrawCanvasViewWithScrollbarReposition()
        {
            // The scrollbar draw is queued as a pre-paint handler and runs on the next paint with
            // that paint's surface and matrix, so the invalidate must follow the queueing.
            _prePaintTempHandler.Add((tuple) => DrawScrollbars(tuple.Item1.Surface.Canvas, tuple.Item2));
            CanvasView
                .InvalidateSurface();
        }

        static (float dx, float dy) CalculateMatrixTranslationDifference(CraftingMachineCanvasPageViewModel ViewModel, SKCanvasView CanvasView)
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            float scale = (float)displayInfo.Density;
            var originalMatrix = ViewModel.DrawMatrix;
            // The view size is in device-independent units and is multiplied by density to reach
            // the pixel space of the draw matrix.
            var newMatrix = CalculateMatrix(CanvasView.Width * scale,
                CanvasView.Height * scale,
                ViewModel.SvgCanvasWidth,
                ViewModel.SvgCanvasHeight,
                originalMatrix);
            // Only the translation part is compared. Scale differences between the two matrices
            // are ignored.
            return (newMatrix.TransX - originalMatrix.TransX, newMatrix.TransY - originalMatrix.TransY);
        }

        private bool UpdateScrollbarPosition()
        {
            var (txDiff, tyDiff) = CalculateMatrixTranslationDifference(ViewModel: ViewModel, CanvasView: CanvasView);

            // Without a scrollbar from an earlier paint there is nothing to map against, and the
            // stored positions stay as they are.
            if (_lastScrollbar == null)
            {
                return false;
            }
            var originalMatrix = ViewModel.DrawMatrix;
            var mapper = MakeScrollbarMapper(ViewModel, originalMatrix, CanvasView, _lastScrollbar);
            // Both ends are computed with the negated difference between the current matrix and
            // the recalculated one, so the current translation is measured on the same scale as
            // the two ends.
            var (_, newMatrixLeft) = mapper.CalculateNewMatrix(xpos: 0.0f, ypos: 0.0f, deltaX: -txDiff, deltaY: -tyDiff);
            var (_, newMatrixRight) = mapper.CalculateNewMatrix(xpos: 1.0f, ypos: 1.0f, deltaX: -txDiff, deltaY: -tyDiff);
            var (xLeft, xRight) = (newMatrixLeft.TransX, newMatrixRight.TransX);
            var (yLeft, yRight) = (newMatrixLeft.TransY, newMatrixRight.TransY);
            float threshold = 1e-4f;

            // Each axis offset is where the current translation sits between the translations for
            // scroll position 0 and 1, e.g. TransX 150 between 100 and 300 gives 0.25. When both
            // ends lie within 1e-4 of each other the content does not scroll on that axis and the
            // thumb is centred at 0.5.
            float xOffset = Math.Abs(xRight - xLeft) < threshold ? 0.5f : (originalMatrix.TransX - xLeft) / (xRight - xLeft);
            float yOffset = Math.Abs(yRight - yLeft) < threshold ? 0.5f : (originalMatrix.TransY - yLeft) / (yRight - yLeft);

            // A translation beyond either end would put the thumb off the track, so the offset is
            // held to the range 0 to 1.
            xOffset = Clamp(0, 1, xOffset);
            yOffset = Clamp(0, 1, yOffset);

            // Returns true only when a position actually moved, so callers can skip a redraw when
            // nothing changed.
            if (_scrollbarParams.xpos != xOffset || _scrollbarParams.ypos != yOffset)
            {
                _scrollbarParams.xpos = xOffset;
                _scrollbarParams.ypos = yOffset;
                return true;
            }
            return false;
        }
        #endregion

        #region Gestures

        private void AddGestures()
        {
            SetGestureUpdate();

            if (CanvasView != null)
            {
                CanvasView.GestureRecognizers.Add(_pinchGestureRecognizer);
            }
        }

        private void SetGestureUpdate()
        {
            _pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
        }


        #endregion

        #region Submit code
        public SvgSelectionRectangle SelectionRectangle
        {
            get => _selectionRectangle; set
            {
                _selectionRectangle = value;
                BumpViewModelHasSelection();
            }
        }
        /// <summary>
        /// HasSelection mirrors whether a selection rectangle exists. It is set from the property
        /// setter and again when the binding context changes.
        /// </summary>
        private void BumpViewModelHasSelection()
        {
            if (ViewModel != null)
            {
                ViewModel.HasSelection = _selectionRectangle != null;
            }
        }

        #endregion

        #region Attached events

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only selection, grid, ruler and right-toolbar visibility rebuild the menu. When
                // CanUpdateTopmenu is false, one change is skipped and the flag is re-armed for
                // the next.
                if (e.PropertyName == "HasSelection" || e.PropertyName == "IsGridVisible" || e.PropertyName == "IsRulerVisible" || e.PropertyName == "RightToolbarItemVisible")
                {
                    if (!ViewModel.CanUpdateTopmenu)
                    {
                        ViewModel.CanUpdateTopmenu = true;
                        return;
                    }

                    RemoveTopMenu();
                    // A selection change only re-adds the menu items. The other properties also
                    // reconfigure the menu first.
                    if (e.PropertyName == "HasSelection")
                    {
                        AttachTopMenu();
                    }
                    else
                    {
                        InitializeTopMenu();
                    }
                    ViewModel.CanUpdateTopmenu = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private async void AddRightPanel()
        {
            try
            {
                // The panel is built once. Later calls return at once.
                if (_isRightPanelInitialized)
                {
                    return;
                }

                // IsSaving is held on during the delay and the build, and is cleared on both the
                // success and the failure path.
                ViewModel.IsSaving = true;

                await Task.Delay(300);

                CraftingRightPanel rightPanel = new CraftingRightPanel
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = DeviceInfo.Platform.ToString().ToLower() switch
                    {
                        var platform when platform.Equals(DevicePlatform.Android.ToString().ToLower()) => 312,
                        var platform when platform.Equals(DevicePlatform.iOS.ToString().ToLower()) => 280,
                        var platform when platform.Equals(DevicePlatform.WinUI.ToString().ToLower()) => 360,
                        var platform when platform.Equals(DevicePlatform.MacCatalyst.ToString().ToLower()) => 400,
                        _ => 360,
                    },
                    IsVisible = true
                };

                // The panel shares the page's view model.
                rightPanel.BindingContext = BindingContext;
                rightPanelPlaceholder.Content = rightPanel;
                rightPanel.ForceLayout();
                _isRightPanelInitialized = true;

                ViewModel.IsSaving = false;
            }
            catch (Exception ex)
            {
                ViewModel.IsSaving = false;
                await ViewModel.NotImplementedYet(ex.Message);

                return;
            }
        }
        #endregion

        #region Top menu

        private void InitializeTopMenu()
        {
            // The nav bar is shown before the menu is configured and attached.
            Shell.SetNavBarIsVisible(this, true);
            ConfigureTopMenu();
            AttachTopMenu();
        }

        private void AttachTopMenu()
        {
            MenuBarItems.Clear();
            MenuBarItems.Add(menuFile);
            MenuBarItems.Add(menuEdit);
            MenuBarItems.Add(menuObject);
            MenuBarItems.Add(menuView);
            MenuBarItems.Add(menuOutput);
            // A Window menu is added only on Mac Catalyst, placed just before Help.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                MenuBarItems.Add(menuWindow);
            }
            MenuBarItems.Add(menuHelp);
        }

        private void RemoveTopMenu()
        {
            try
            {
                MenuBarItems.Clear();
            }
            catch (Exception)
            {

            }
        }

        private void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
        {
        }

        private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
        {
        }

        /// <summary>
        /// Ctrl is used on Windows and Cmd everywhere else.
        /// </summary>
        private KeyboardAcceleratorModifiers GetModifier()
        {
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                return KeyboardAcceleratorModifiers.Ctrl;
            }
            else
            {
                return KeyboardAcceleratorModifiers.Cmd;
            }
        }

        private KeyboardAcceleratorModifiers GetMultipleModifiers()
        {
            return KeyboardAcceleratorModifiers.Ctrl | KeyboardAcceleratorModifiers.Shift;
        }
        #endregion
    }
}
