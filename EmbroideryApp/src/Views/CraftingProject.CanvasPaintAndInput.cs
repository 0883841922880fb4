/*
 * Draws the crafting canvas with SkiaSharp and routes menu, keyboard, pinch and mouse-wheel input
 * into selection changes, design moves and zoom. Each paint builds a fit matrix from the view
 * model's DrawMatrix and mat size. It may shift document elements by a one-time margin, recorded
 * in preferences, and then draws the mat, material, border, document elements, selection, ruler
 * and box-select outline in that order. Menu clicks, the global key hook and messenger messages
 * all end in ProcessTopMenuEvents, keyed by lowercase menu class ids. Zoom rewrites the view
 * model's DrawMatrix so the point under the view centre stays put. OnAppearing registers the
 * messenger and starts the key hook, and OnDisappearing undoes both.
 */
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Platforms.MacCatalyst;
using EmbroideryApp.Platforms.Windows;
using EmbroideryApp.Popups;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls;
using quasaBex.App.Shared.Platforms.Windows;
using quasaBex.App.Shared.Utility;
using SharpHook;
using SkiaSharp;
using Svg.Skia;
using IMenuElement = Microsoft.Maui.Controls.IMenuElement;

namespace EmbroideryApp.Views
{
    public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
    {
        /// <summary>
        /// Services are stored before InitializeComponent because CreateEditMenu, called last,
        /// reads _i18n for every menu label.
        /// </summary>
        public CraftingProject(IPreferences preferences, II18n i18n)
        {
            _preferences = preferences;
            _i18n = i18n;

            InitializeComponent();

            // Setting BindingContext raises OnBindingContextChanged, which subscribes to the view
            // model's PropertyChanged and fills the viewModel field used by OnAppearing.
            BindingContext = Application.Current.MainPage.Handler.MauiContext.Services.GetService<CraftingProjectViewModel>();

            // Pinch zoom is wired only on Mac Catalyst; Windows gets mouse-wheel zoom from
            // OnHandlerChanged instead.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                AddGestures();

            _touchCanvasViewHandler.CanvasView = canvasView;
            _touchCanvasViewHandler.Delegate = this;
            Shell.SetNavBarIsVisible(this, true);

            CreateEditMenu();
        }
        /// <summary>
        /// Stays 1 until the first paint reads the real display density; RealWorldMmAsDocumentUnits
        /// depends on it.
        /// </summary>
        private float _displayDensity = 1;
        private TouchCanvasViewHandler _touchCanvasViewHandler = new TouchCanvasViewHandler();

        /// <summary>
        /// Null while no binding context is set; the explicit cast throws if the context is some
        /// other type.
        /// </summary>
        private CraftingProjectViewModel _viewModel => (CraftingProjectViewModel)BindingContext;

        /// <summary>
        /// Returns without drawing when the view model, surface, MAUI context or selected mat label
        /// is missing, so later steps can read them without null checks.
        /// </summary>
        void OnPaintSurfaceImpl(SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs args)
        {
            if (_viewModel == null || args == null || args.Surface == null)
                return;

            if (Application.Current.Handler.MauiContext == null)
                return;

            if (_viewModel.SelectedCraftingMat == null || _viewModel.SelectedCraftingMat.Text == null) return;

            var info = args.Info;
            // The returned matrix, used below as mtx, maps document coordinates to surface pixels
            // for every layer drawn in this frame.
            var fitMatrix = CalculateMatrix(info.Width, info.Height, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, _viewModel.DrawMatrix);

            var isnextpageLoaded = _preferences.Get("NextPageLoaded", false);
            // The margin shift runs only after the "NextPageLoaded" preference is set, and only
            // for the 12x24 mats that need a boundary or for the no-mat option.
            if ((IsBoundryRectangleRequired() || IsMatlessMaterial()) && isnextpageLoaded)
            {
                // Once the "IsElementUpdated" preference is true, later paints skip the shift, so
                // elements are not moved again on every redraw.
                _viewModel.IsElementUpdated = _preferences.Get("IsElementUpdated", false);
                if (!_viewModel.IsElementUpdated)
                {
                    var commandsRequired = _preferences.Get("CommandsRequired", false);
                    var marginX = 0f;
                    var marginY = 0f;
                    // Margins by case: commands required on a boundary mat gives (0, 8) and
                    // without a mat (12, 18); otherwise a boundary mat gives (0, 15) and no mat
                    // gives (14, 25).
                    if (commandsRequired)
                    {
                        marginX = IsBoundryRectangleRequired() ? 0 : 12f;
                        marginY = IsBoundryRectangleRequired() ? 8f : 18f;
                    }
                    else
                    {
                        marginX = IsBoundryRectangleRequired() ? 0 : 14f;
                        marginY = IsBoundryRectangleRequired() ? 15f : 25f;
                    }
                    // On Windows a non-empty cutter document is shifted in place of the current
                    // document.
                    var designToProcess = DeviceInfo.Platform.Equals(DevicePlatform.WinUI) && SendToCutterPopupPageViewModel.CutterCraftingDocument!=null && SendToCutterPopupPageViewModel.CutterCraftingDocument.Elements.Count()>0?
                                            SendToCutterPopupPageViewModel.CutterCraftingDocument : _viewModel.CurrentCraftingDocument;
                    
                    foreach (var element in designToProcess.Elements)
                    {
                        var isCuttingCompleted = element.IsCuttingCompleted;
                        // An element qualifies if it has a transform and is marked transformed, or
                        // if it is marked to ignore shifting while "do not rearrange" was clicked.
                        var isTransformRequired = (element.Transform != null && element.IsTransformed)
                            || (element.Transform != null && element.IsShiftIgnored && _viewModel.IsDoNotRearrangeClicked);
                        var isWindows = DeviceInfo.Platform.Equals(DevicePlatform.WinUI);
                        // Windows also requires the cutting-completed flag. That flag is cleared
                        // after the move, so the same element does not qualify again through it.
                        if ((isWindows && isTransformRequired && isCuttingCompleted) || (!isWindows && isTransformRequired))
                        {
                            _viewModel.TransformElement(element, SKMatrix.CreateTranslation(marginX, marginY));
                            _viewModel.IsElementUpdated = true;
                            element.IsCuttingCompleted = false;
                            _preferences.Set("IsElementUpdated", true);
                        }
                    }
                    // The document is reset once after the loop, and only if at least one element
                    // moved.
                    if (_viewModel.IsElementUpdated)
                        _viewModel.ResetCraftingDocument();
                }
            }
            _displayDensity = (float)(DeviceDisplay.MainDisplayInfo.Density);

            var canvas = args.Surface.Canvas;
            var mtx = fitMatrix;

            // An empty DrawMatrix means the view has not been fitted yet: ZoomToCanvas is
            // scheduled 5 ms later and this frame is skipped. Returning false makes the timer fire
            // once.
            if (_viewModel.DrawMatrix == SKMatrix.Empty)
            {
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => { ZoomToCanvas(); return false; });
                return;
            }

            // Layers paint in order, so the mat and then the material are drawn first and end up
            // beneath everything after them.
            canvas.Clear(SKColor.Parse("#9e9e9e"));
            DrawCraftingMat(canvas, mtx);

            var matcolor = _viewModel.SelectedMaterialColor;
            DrawCraftingMaterial(canvas, matcolor, mtx);

            // Borders are drawn only when not printing; the boundary variant is for the two 12x24
            // mats.
            if (!_viewModel.CanPrint)
            {
                if (IsBoundryRectangleRequired())
                {
                    DrawCraftingBorder(canvas, mtx);
                }
                else
                {
                    DrawDefaultCraftingBorder(canvas, mtx);
                }
            }

            {
                // The material colour crosses libraries through its hex form, and cut paths are
                // drawn as outlines without fill.
                var drawParams = new CraftingDocumentNS.CanvasDrawParams()
                {
                    IsAntialiased = true,
                    MaterialColorToDraw = CraftingDocumentNS.CraftingDocumentRGB.FromHex(matcolor.ToHex()),
                    RemoveFillForCutPaths = true,
                };

                // Maps a canvas-view point back to document coordinates by inverting mtx; the
                // inverse is recomputed on each call.
                Func<SKPoint, SKPoint> dp = ptCanvasViewDraw =>
                {
                    return mtx.Invert().MapPoint(ptCanvasViewDraw);
                };

                drawParams.SetupUnitConversion(dp, (float)DeviceDisplay.MainDisplayInfo.Density);

                drawParams.UsageToDraw = CraftingDocumentNS.CraftingUsage.Embroidery;

                // The auto-restore puts back the canvas matrix after the block, so the selection,
                // ruler and tool overlays start from the untransformed canvas.
                using (new SKAutoCanvasRestore(canvas))
                {
                    canvas.SetMatrix(mtx);
                    drawParams.MaterialSizeWidthInMm = _viewModel.MaterialSizeWidthInMm;
                    // Elements are drawn in two passes with different UsageToDraw values,
                    // Embroidery then DrawingOnly, and the second pass paints over the first.
                    _viewModel?.CurrentCraftingDocument?.DrawElements(canvas, drawParams);

                    drawParams.UsageToDraw = CraftingDocumentNS.CraftingUsage.DrawingOnly;

                    _viewModel?.CurrentCraftingDocument?.DrawElements(canvas, drawParams);
                }
            }

            // Overlays come after the document so they stay visible on top of the elements.
            DrawSelectionRectangle(canvas, mtx);

            if (_viewModel.IsRulerVisible)
                DrawRuler(canvas, mtx);

            DrawToolContent(args.Surface.Canvas, mtx);
        }

        /// <summary>
        /// Draws only in box-select mode. The rectangle is in document units because mtx is applied
        /// first, and the stroke is half of RealWorldMmAsDocumentUnits, so its on-screen width
        /// stays the same at any zoom. With density 2 and ScaleX 4 that is 6.2992125 × 2 / 4 ≈
        /// 3.15, halved to about 1.57 document units.
        /// </summary>
        private void DrawToolContent(SKCanvas canvas, SKMatrix mtx)
        {
            if (_viewModel?.CraftProjectTouchMode == CraftProjectTouchMode.boxSelect)
            {
                using (new SKAutoCanvasRestore(canvas))
                {
                    canvas.SetMatrix(mtx);
                    var rectForBoxSelect = _viewModel?.RectForBoxSelect();

                    if (rectForBoxSelect != null)
                        canvas.DrawRect((SKRect)rectForBoxSelect, new SKPaint()
                        {
                            Style = SKPaintStyle.Stroke,
                            Color = SKColors.Blue,
                            StrokeWidth = RealWorldMmAsDocumentUnits() * 0.5f
                        });
                }
            }
        }

        /// <summary>
        /// Matches the selected mat's display text against the localized labels of the two 12x24
        /// mats, so the result depends on the strings the current language returns. It is true only
        /// when CanPrint is false. The local _i18n hides the field and is resolved from the service
        /// provider on each call.
        /// </summary>
        private bool IsBoundryRectangleRequired()
        {
            var _i18n = Application.Current.Handler.MauiContext.Services.GetService<II18n>();
            var craftingMatName = _viewModel.SelectedCraftingMat.Text;
            if (craftingMatName == _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape")
                || craftingMatName == _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait"))
            {
                return _viewModel.CanPrint ? false :true;
            }
            return false;

        }

        /// <summary>
        /// Same label-matching rule as IsBoundryRectangleRequired, for the "No Cutting Mat" label;
        /// printing mode always yields false.
        /// </summary>
        private bool IsMatlessMaterial()
        {
            var _i18n = Application.Current.Handler.MauiContext.Services.GetService<II18n>();
            if (_viewModel.SelectedCraftingMat.Text==_i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
            {
                return _viewModel.CanPrint ? false : true;
            }
            return false;
        }
        /// <summary>
        /// Places the ruler 5 DIPs from the left and top edges and passes the selection bounds, or
        /// an empty rectangle when nothing is selected.
        /// </summary>
        void DrawRuler(SKCanvas canvas, SKMatrix mtx)
        {
            var ruler = MakeRuler(canvas, mtx);

            ruler.LeftGapInDips = 5;
            ruler.TopGapInDips = 5;

            SKRect? sr = default;

            if (SelectionRectangle != null)
                sr = SelectionRectangle.Bounds;

            ruler.Draw(_viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, sr ?? default(SKRect));
        }

        CraftingCanvasRuler MakeRuler(SKCanvas canvas, SKMatrix mtx)
        {
            return new CraftingCanvasRuler()
            {
                Canvas = canvas,
                MainDisplayDensity = (float)DeviceDisplay.MainDisplayInfo.Density,
                DocumentTransform = mtx,
                Units = _viewModel.MeasurementUnits,
            };
        }
        /// <summary>
        /// Every assignment, even of the same value, updates HasSelection and forces a repaint.
        /// </summary>
        public SvgSelectionRectangle SelectionRectangle
        {
            get => _selectionRectangle;
            set
            {
                _selectionRectangle = value;

                BumpViewModelHasSelection();

                this.canvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// HasSelection mirrors whether a selection rectangle exists; nothing happens before a view
        /// model is bound.
        /// </summary>
        void BumpViewModelHasSelection()
        {
            if (_viewModel != null)
                _viewModel.HasSelection = _selectionRectangle != null;
        }

        // Top menu flyout items and shortcut keys
        PinchGestureRecognizer _pinchGestureRecognizer = new PinchGestureRecognizer();

        private float HalfInchMarginValue = 5;// cutter commands
        private float MatlessMarginYValue = 18;// matless material
        private float MatlessMarginXValue = 12;// matless material

        /// <summary>
        /// The class id is lowercased before the check, so "menuItemUp" matches "menuitemup".
        /// Clicks on the four move items do nothing here; arrow movement comes from Hook_KeyPressed
        /// and the messenger.
        /// </summary>
        void TopmenuFlyoutItemClicked(object sender, EventArgs e)
        {
            var menuFlyoutItem = sender as MenuFlyoutItem;
            if (menuFlyoutItem != null)
            {
                var classId = menuFlyoutItem.ClassId;
                var listToAvoid = new string[] { "menuitemup", "menuitemdown", "menuitemright", "menuitemleft" };
                if (!listToAvoid.Contains(classId.ToLower()))
                    ProcessTopMenuEvents(classId);
            }
        }
        /// <summary>
        /// Select None uses Ctrl+Shift on every platform.
        /// </summary>
        KeyboardAcceleratorModifiers GetMultipleModifiers()
        {
            return KeyboardAcceleratorModifiers.Ctrl | KeyboardAcceleratorModifiers.Shift;
        }
        /// <summary>
        /// Select All and Box Select use Ctrl on Windows and Cmd on every other platform.
        /// </summary>
        KeyboardAcceleratorModifiers GetModifier()
        {
            return DeviceInfo.Platform == DevicePlatform.WinUI ? KeyboardAcceleratorModifiers.Ctrl : KeyboardAcceleratorModifiers.Cmd;
        }

        /// <summary>
        /// Divides by the current zoom (ScaleX), so the result grows as the user zooms out and
        /// keeps on-screen sizes fixed. A ScaleX of zero gives an infinite float.
        /// </summary>
        internal float RealWorldMmAsDocumentUnits()
        {
            return 6.2992125f * _displayDensity / _viewModel.DrawMatrix.ScaleX;
        }

        /// <summary>
        /// The Edit label ends with an invisible zero-width space, so its text is not exactly
        /// "Edit".
        /// </summary>
        void CreateEditMenu()
        {
            editMenu = new MenuBarItem()
            {
                Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_edit, "Edit") + "\u200B",
            };

            MenuFlyoutItem moveUpItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.crafting_project_move_up, "Move Up"),
                ClassId = "menuItemUp",
            };
            // The four move items use bare arrow keys with no modifier.
            moveUpItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = KeyboardAcceleratorModifiers.None, Key = "Up" });
            moveUpItem.IsEnabled = true;
            moveUpItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveUpItem);

            MenuFlyoutItem moveDownItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.crafting_project_move_down, "Move Down"),
                ClassId = "menuItemDown",
            };
            moveDownItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = KeyboardAcceleratorModifiers.None, Key = "Down" });
            moveDownItem.IsEnabled = true;
            moveDownItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveDownItem);

            MenuFlyoutItem moveRightItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.crafting_project_move_right, "Move Right"),
                ClassId = "menuItemRight"
            };
            moveRightItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = KeyboardAcceleratorModifiers.None, Key = "Right" });
            moveRightItem.IsEnabled = true;
            moveRightItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveRightItem);

            MenuFlyoutItem moveLeftItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.crafting_project_move_left, "Move Left"),
                ClassId = "menuItemLeft"
            };
            moveLeftItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = KeyboardAcceleratorModifiers.None, Key = "Left" });
            moveLeftItem.IsEnabled = true;
            moveLeftItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveLeftItem);

            editMenu.Add(new MenuFlyoutSeparator());

            MenuFlyoutItem selectAllItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.common_label_select_all, "Select All"),
                ClassId = "menuItemSelectAll"
            };
            selectAllItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = GetModifier(), Key = "A" });
            selectAllItem.IsEnabled = true;
            selectAllItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(selectAllItem);

            MenuFlyoutItem selectNoneItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.common_label_select_none, "Select None"),
                ClassId = "menuItemSelectNone"
            };
            selectNoneItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = GetMultipleModifiers(), Key = "A" });
            selectNoneItem.IsEnabled = true;
            selectNoneItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(selectNoneItem);

            MenuFlyoutItem boxSelectItem = new MenuFlyoutItem
            {
                Text = @_i18n.GetString2(LanguageKeys.common_label_select_box_select, "Box Select"),
                ClassId = "menuItemBoxSelect"
            };
            boxSelectItem.KeyboardAccelerators.Add(new KeyboardAccelerator() { Modifiers = GetModifier(), Key = "B" });
            boxSelectItem.IsEnabled = true;
            boxSelectItem.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(boxSelectItem);

            // The menu takes effect only once it is added to the page's menu bar.
            MenuBarItems.Add(editMenu);
        }

        /// <summary>
        /// The SharpHook hook is global, so it sees key events system-wide, not only while this
        /// page has focus. RunAsync keeps the task alive until the hook is disposed in
        /// OnDisappearing, and each OnAppearing creates a new hook.
        /// </summary>
        private async void TrackKeyPress()
        {
            hookKey = new TaskPoolGlobalHook();
            hookKey.KeyPressed += Hook_KeyPressed;
            hookKey.KeyReleased += Hook_KeyReleased;
            await hookKey.RunAsync();
        }
        /// <summary>
        /// Releasing either Ctrl key clears the multi-select state that Hook_KeyPressed set.
        /// </summary>
        private void Hook_KeyReleased(object sender, KeyboardHookEventArgs e)
        {
            var currentkey = e.Data.KeyCode.ToString().ToLower();
            switch (currentkey)
            {
                case "vcleftcontrol": ProcessCtrlKeyEvents(false); break;
                case "vcrightcontrol": ProcessCtrlKeyEvents(false); break;
            }
        }
        /// <summary>
        /// Key codes are compared as lowercased enum names, for example VcUp becomes "vcup", and
        /// the arrow keys map to the same ids the menu uses. Other keys are ignored.
        /// </summary>
        private void Hook_KeyPressed(object sender, KeyboardHookEventArgs e)
        {
            var currentkey = e.Data.KeyCode.ToString().ToLower();
            switch (currentkey)
            {
                case "vcdown":
                    {
                        ProcessTopMenuEvents("menuitemdown");
                        break;
                    }
                case "vcup":
                    {
                        ProcessTopMenuEvents("menuitemup");
                        break;
                    }
                case "vcleft":
                    {
                        ProcessTopMenuEvents("menuitemleft");
                        break;
                    }
                case "vcright":
                    {
                        ProcessTopMenuEvents("menuitemright");
                        break;
                    }
                case "vcleftcontrol":
                case "vcrightcontrol":
                    {
                        ProcessCtrlKeyEvents(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Raw string messages are treated directly as menu ids, and MenuItemMessage supplies its
        /// ClassId; exceptions from the second handler are swallowed. The messenger rejects a
        /// second registration of the same recipient and message type, so each call must be matched
        /// by the unregister in OnDisappearing.
        /// </summary>
        private void ReceiveKeyboardArrowkeyEvents()
        {
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) => { ProcessTopMenuEvents(m); });
            WeakReferenceMessenger.Default.Register<MenuItemMessage>(this, (r, m) => { try { ProcessTopMenuEvents(m.ClassId); } catch (Exception ex) { } });
        }

        /// <summary>
        /// Lowercasing makes the ids case-insensitive, and unknown ids are ignored. Moves step by
        /// one unit with Y growing downward, so "up" is (0, -1). The multiple-select id toggles the
        /// Ctrl state and can arrive only by message, since the edit menu has no item for it.
        /// </summary>
        void ProcessTopMenuEvents(string message)
        {
            switch (message.ToLower())
            {
                case "menuitemup":
                    {
                        MoveDesignUsingArrowKey(0, -1);
                        break;
                    }
                case "menuitemleft":
                    {
                        MoveDesignUsingArrowKey(-1, 0);
                        break;
                    }
                case "menuitemdown":
                    {
                        MoveDesignUsingArrowKey(0, 1);
                        break;
                    }

                case "menuitemright":
                    {
                        MoveDesignUsingArrowKey(1, 0);
                        break;
                    }
                case "menuitemmultipleselect":
                    {
                        _viewModel.IsCtrlBtnPressed = !_viewModel.IsCtrlBtnPressed;
                        break;
                    }
                case "menuitemselectall":
                    {
                        SelectAll();
                        break;
                    }
                case "menuitemselectnone":
                    {
                        DeselectShape();
                        break;
                    }
                case "menuitemboxselect":
                    {
                        Boxselect();
                        break;
                    }
            }
        }
        void ProcessCtrlKeyEvents(bool isPressed)
        {
            _viewModel.IsCtrlBtnPressed = isPressed;
        }
        /// <summary>
        /// The messenger and key hook are set up on every appearance, but InitializeAsync runs only
        /// once, with the flag set after it completes.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ReceiveKeyboardArrowkeyEvents();
            TrackKeyPress();

            if (!isInitialized)
            {
                await viewModel.InitializeAsync();
                isInitialized = true;
            }
        }
        /// <summary>
        /// Unregisters both message types and detaches and disposes the hook; this also ends the
        /// RunAsync awaited in TrackKeyPress.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            WeakReferenceMessenger.Default.Unregister<string>(this);
            WeakReferenceMessenger.Default.Unregister<MenuItemMessage>(this);
            hookKey.KeyPressed -= Hook_KeyPressed;
            hookKey.KeyReleased -= Hook_KeyReleased;
            hookKey.Dispose();
        }
        /// <summary>
        /// Called only on Mac Catalyst; the recognizer is attached only if the canvas view exists.
        /// </summary>
        void AddGestures()
        {
            SetGestureUpdate();

            // add the pinch gesture to the pinch target
            if (this.canvasView != null)
            {
                this.canvasView.GestureRecognizers.Add(_pinchGestureRecognizer);
            }
        }

        void SetGestureUpdate()
        {
            _pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
        }
        /// <summary>
        /// Only the running phase zooms: the helper turns the gesture scale into a percentage for
        /// OnZoom, then the canvas repaints.
        /// </summary>
        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Running)
            {
                int zoom = PinchZoomHandlerMacCatalyst.CalculateZoomValue(e.Scale);
                OnZoom(zoom);
                canvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// Subscribes to the new view model's changes, syncs HasSelection and keeps the viewModel
        /// field in step for OnAppearing.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                BumpViewModelHasSelection();
                this.viewModel = this.BindingContext as CraftingProjectViewModel;
            }
        }

        /// <summary>
        /// Acts only when the platform view is a Windows SKXamlCanvas. Each wheel notch zooms by
        /// 1%, with 101 going in and 99 going out, and marking the event handled keeps it from
        /// scrolling the page.
        /// </summary>
        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();

            var xamlControl = this.canvasView.Handler?.PlatformView as SkiaSharp.Views.Windows.SKXamlCanvas;
            if (xamlControl == null)
                return;
            xamlControl.PointerWheelChanged += (s, e) =>
            {
                var mouseMovementDelta = e.GetCurrentPoint(xamlControl).Properties.MouseWheelDelta;
                var p = e.GetCurrentPoint(xamlControl).Position;

                if (mouseMovementDelta != 0)
                {
                    e.Handled = true;
                    if (mouseMovementDelta > 0)
                    {
                        OnZoom(101);
                    }
                    else
                    {
                        OnZoom(99);
                    }

                    canvasView.InvalidateSurface();
                }
            };
        }

        /// <summary>
        /// The view model signals work by bumping counter properties; this maps each one to a
        /// zoom-to-fit, a repaint or a deselect. A new mat image drops the cached SVG and reloads
        /// it only when the path is non-empty.
        /// </summary>
        void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CraftingProjectViewModel.PreviewZoomCounter))
                ZoomToCanvas();
            else if (e.PropertyName == nameof(CraftingProjectViewModel.PreviewRedrawCounter))
            {
                this.canvasView.InvalidateSurface();
            }
            else if (e.PropertyName == nameof(CraftingProjectViewModel.PreviewResetSelectionCounter))
            {
                DeselectShape();
            }
            else if (e.PropertyName == nameof(CraftingProjectViewModel.CraftingMatImage))
            {
                svgCraftingMat = null;

                if (!string.IsNullOrEmpty(_viewModel.CraftingMatImage))
                    LoadSvg(_viewModel.CraftingMatImage);
            }
            else if (e.PropertyName == nameof(CraftingProjectViewModel.ZoomByPercentage))
            {
                OnZoom(_viewModel.ZoomByPercentage);
                canvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// Zooms about the view centre. The canvas size in DIPs times density gives pixels, the
        /// document point under the centre is found through the inverse matrix, and the matrix is
        /// scaled about the origin. It is then translated so that point returns to the centre.
        /// Example: 400x300 DIPs at density 2 gives a centre of (400, 300); with an identity matrix
        /// and 200%, p maps to (800, 600), and the translation (-400, -300) brings it back.
        /// </summary>
        void OnZoom(double percentage)
        {
            var vm = _viewModel;
            var canvasView = this.canvasView;

            if (vm == null || canvasView == null)
                return;

            var zoom = percentage / 100;

            double displayScale = DeviceDisplay.MainDisplayInfo.Density;

            float cw = (float)(canvasView.Width * displayScale);
            float ch = (float)(canvasView.Height * displayScale);

            var p = vm.DrawMatrix.Invert().MapPoint(cw * 0.5f, ch * 0.5f);

            var m = vm.DrawMatrix;
            m = m.PostConcat(SKMatrix.CreateScale((float)zoom, (float)zoom));

            var p4 = m.MapPoint(p.X, p.Y);

            var m5 = m.PostConcat(SKMatrix.CreateTranslation(cw * (float)0.5 - p4.X, ch * (float)0.5 - p4.Y));

            vm.DrawMatrix = m5;
        }
    }
}
