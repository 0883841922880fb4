/*
 * Backs a modal for picking a basic shape, then resizing, rotating, flipping and framing it with a
 * border or seam allowance before returning the result to the page that opened it. InitializeAsync
 * fills SampleData through the lazy SetData iterator and then renders thumbnails one at a time on
 * the main thread. Every geometric edit acts directly on craftingDocument and then increments
 * SelectedSvgElementCounter, whose change notification is the shared redraw signal. Size and
 * margin edits from the UI are debounced by 200 ms timers. Any edit that changes geometry while a
 * border exists removes the border, transforms the elements and then rebuilds the border from the
 * ElementsClone snapshot.
 */
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Resources.Strings;
using EmbroideryApp.Services.CraftingDocumentManager;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views;
using EmbroideryApp.Views.CreatedOwnDesign;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models.Extensions;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Models;
using CraftingDocumentNS.DocumentExtensions;

namespace EmbroideryApp.ViewModels
{
    /// <summary>
    /// Holds both the shape list state and the live edit state (craftingDocument,
    /// pathElementToCanvas, rotation and size) for one modal session; the result is handed back
    /// through PopModalAsync parameters.
    /// </summary>
    public class CommonShapesViewModel : ViewModelBase
    {
        /// <summary>
        /// Dictionary key under which OnApplyShapeSelectCommand returns the chosen
        /// DesignAndShapeCategory when no edited elements are returned.
        /// </summary>
        public static readonly string ShapesResultKey = "ShapesResultKey";
        /// <summary>
        /// Dictionary key under which OnApplyShapeSelectCommand returns the list of edited document
        /// elements.
        /// </summary>
        public static readonly string NewShapesResultKey = "NewShapesResultKey";
        private readonly IApi _api;
        private readonly IPageDialogService _dialog;
        private readonly II18n _i18n;
        private readonly INavigationService _navigation;
        private ICraftingSamplesOrShapesService _samplesOrShapesService;
        private readonly IPreferences _preferences;
        /// <summary>
        /// Static, so it is shared by every instance; when true, the next CreateBorder or
        /// CreateSeamAllowance call takes a new ElementsClone snapshot, and ChangeToDefaultValues
        /// sets it back to true.
        /// </summary>
        private static bool isFirstExecution = true;
        bool _isUpdating; // flag to prevent recursive updates coled to HeightChanged and WidthChanged

        internal AdvancedShapesTab _advancedPage;
        /// <summary>
        /// The document being edited. OnWeldSelectedPaths and OnUnGroupElements replace it with the
        /// document returned by the weld call, so any reference held elsewhere may point at an
        /// earlier instance.
        /// </summary>
        public ICraftingDocument craftingDocument;
        public ICraftingDocument craftingDocumentClone;
        /// <summary>
        /// Element snapshot given to CraftingBorderAlgorithm as ElementsCloneBorder; it is
        /// reassigned after each rotate or flip, and on the first border or seam run after a reset.
        /// </summary>
        public IEnumerable<ICraftingDocumentElement> ElementsClone;
        /// <summary>
        /// Starting width and height, in millimetres, for both the displayed size and the clone
        /// size.
        /// </summary>
        const float DefaultElementSizeMM = 300.0f;

        /// <summary>
        /// The rotate and flip pivot is found through this element's material colour, so it must be
        /// set before those operations run; choosing a new shape clears it, and while it is null,
        /// Apply returns only the selected shape.
        /// </summary>
        public ICraftingDocumentElement pathElementToCanvas;
        private bool _isAdvancedTabVisible;
        private float _elementHeight = DefaultElementSizeMM, _elementWidth = DefaultElementSizeMM;
        /// <summary>
        /// Never read for its value here; each increment raises a property change that signals the
        /// view to redraw.
        /// </summary>
        private int _selectedSvgElementCounter;
        private double _shapetransformRotation;
        /// <summary>
        /// Rotation, in degrees, already applied to the elements; OnShapeTransformRotationChanged
        /// rotates only by the difference from this value.
        /// </summary>
        public double prevRotationValue;

        /// <summary>
        /// Starts as an empty category so it is never null before SetData picks the first shape.
        /// </summary>
        public DesignAndShapeCategory SelectedShape { get; set; } = new DesignAndShapeCategory(null, null);

        private bool _IsInHelpMode;

        public SKRect bounds;

        /// <summary>
        /// Stores the services, builds the three border options from localized strings, and sets
        /// margin limits for the unit saved in preferences, so the picker and seam values are ready
        /// before InitializeAsync runs.
        /// </summary>
        public CommonShapesViewModel(INavigationService navigation, IPreferences preferences, II18n i18n, IAnalytics analytics, ICraftingSamplesOrShapesService samplesOrShapesService)
            : base(analytics)
        {
            _navigation = navigation;
            _preferences = preferences;
            _i18n = i18n;
                        _samplesOrShapesService = samplesOrShapesService;

            PickerItemSource = MakePickerItemSource();

            SetDefaultValues();

        }

        private double toleranceForDimensionScaling => 1e-6;

        #region Properties

        private float _elementHeightClone = DefaultElementSizeMM, _elementWidthClone = DefaultElementSizeMM;

        private bool _isShapeTabVisible = true;
        public bool IsShapeTabVisible
        {
            get => _isShapeTabVisible;
            set => SetProperty(ref _isShapeTabVisible, value);
        }

        public bool IsAdvancedTabVisible
        {
            get => _isAdvancedTabVisible;
            set => SetProperty(ref _isAdvancedTabVisible, value);
        }

        /// <summary>
        /// The setter is private so that only the edit methods of this class can raise the redraw
        /// signal.
        /// </summary>
        public int SelectedSvgElementCounter
        {
            get => _selectedSvgElementCounter;
            private set => SetProperty(ref _selectedSvgElementCounter, value);
        }

        /// <summary>
        /// Displayed height, kept at or below 1000 by UpdateSize; the unlocked resize branches read
        /// this value, not the parameter they receive.
        /// </summary>
        public float ElementHeight
        {
            get => _elementHeight;
            set => SetProperty(ref _elementHeight, value);
        }

        public float ElementWidth
        {
            get => _elementWidth;
            set => SetProperty(ref _elementWidth, value);
        }

        public double ShapetransformRotation
        {
            get => _shapetransformRotation;
            set => SetProperty(ref _shapetransformRotation, value);
        }

        /// <summary>
        /// The two help colour properties are computed from this flag, so a change notification is
        /// raised for each of them by hand.
        /// </summary>
        public bool IsInHelpMode
        {
            get => _IsInHelpMode;
            set
            {
                SetProperty(ref _IsInHelpMode, value);
                OnPropertyChanged(nameof(HelpButtonBackgroundColor));
                OnPropertyChanged(nameof(HelpButtonIconColor));
            }
        }

        public Color HelpButtonBackgroundColor
        {
            get
            {
                if (IsInHelpMode)
                {
                    return AppColors.EmbroideryMenuButtonIconColor;
                }

                return AppColors.GetColor("PanelBackground");
            }
        }

        public Color HelpButtonIconColor
        {
            get
            {
                if (IsInHelpMode)
                {
                    return AppColors.EmbroideryMenuButtonActiveIconColor;
                }

                return AppColors.PrimaryTextColor;
            }
        }

        private bool _transformLockProportions = true;
        /// <summary>
        /// When true, a width or height edit scales both axes by the same ratio; when false, both
        /// axes are set to the current ElementWidth and ElementHeight.
        /// </summary>
        public bool TransformLockProportions
        {
            get => _transformLockProportions;
            set => SetProperty(ref _transformLockProportions, value);
        }

        private ICollection<DesignAndShapeCategory> _sampleData;
        public ICollection<DesignAndShapeCategory> SampleData
        {
            get => _sampleData;
            set => SetProperty(ref _sampleData, value);
        }

        private HelpView.ID _designAndShapeListItemlID;

        public HelpView.ID DesignAndShapeListItemlID
        {
            get => _designAndShapeListItemlID;
            set => SetProperty(ref _designAndShapeListItemlID, value);
        }

        public bool IsElementHeightWidthChanged;
        // this is the conversion of the MakePreview function, and is used to display the shape

        private const string CraftingUnitsKey = "unit_Crafting";

        /// <summary>
        /// Only the exact stored string "mm" gives metric; a missing key defaults to "mm", and any
        /// other stored value gives imperial.
        /// </summary>
        public MeasurementUnitsEnum MeasurementUnits => _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;

        private bool _isAdvancedTabEnabled;

        public bool IsAdvancedTabEnabled
        {
            get => _isAdvancedTabEnabled;
            set => SetProperty(ref _isAdvancedTabEnabled, value);
        }

        /// <summary>
        /// Built once in the constructor; SelectedPickerItem is set to its first entry ("NoBorder")
        /// at initialization and on each full reset.
        /// </summary>
        public ICollection<ShapeDropDownModel> PickerItemSource { get; set; }

        private ShapeDropDownModel _selectedPickerItem;
        public ShapeDropDownModel SelectedPickerItem
        {
            get => _selectedPickerItem;
            set => SetProperty(ref _selectedPickerItem, value);
        }

        /// <summary>
        /// The IndexValue strings are the keys compared in OnBorderOptionChangedCommand and
        /// OnApplyShapeSelectCommand; each Text uses a localized string with an English fallback.
        /// </summary>
        public ICollection<ShapeDropDownModel> MakePickerItemSource()
        {
            return new ShapeDropDownModel[]
            {
                new ShapeDropDownModel()
                {
                    Icon = FontIcons.None,
                    Text = _i18n.GetString2(LanguageKeys.common_shape_no_border, "No Border", null)
                    ,IndexValue = "NoBorder"
                },
                new ShapeDropDownModel()
                {
                    Icon = FontIcons.Border_offset,
                    Text = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_add_border, "Add Border", null)
                    ,IndexValue = "AddBorder"
                },
                new ShapeDropDownModel()
                {
                    Icon= FontIcons.Seam_allowance_44,
                    Text = _i18n.GetString2(LanguageKeys.common_shape_add_seam_allowance, "Add Seam Allowance", null),
                    IndexValue = "AddSeamAllowance"
                },
            };
        }

        private bool _isBorderAvailable;
        public bool IsBorderAvailable
        {
            get => _isBorderAvailable;
            set => SetProperty(ref _isBorderAvailable, value);
        }

        private bool _isSeamAllowanceAvailable;
        public bool IsSeamAllowanceAvailable
        {
            get => _isSeamAllowanceAvailable;
            set => SetProperty(ref _isSeamAllowanceAvailable, value);
        }

        private bool _isAddborderGroupedToggled = true;
        public bool IsAddborderGroupedToggled
        {
            get => _isAddborderGroupedToggled;
            set => SetProperty(ref _isAddborderGroupedToggled, value);
        }

        private bool _excludeHolesSwitch;
        public bool ExcludeHolesSwitch
        {
            get => _excludeHolesSwitch;
            set => SetProperty(ref _excludeHolesSwitch, value);
        }

        private double _addBorderMarginInMm = 5;
        public double AddBorderMarginInMm
        {
            get => _addBorderMarginInMm;
            set => SetProperty(ref _addBorderMarginInMm, value);
        }

        private bool _isRoundCornerSelected = true;
        public bool IsRoundCornerSelected
        {
            get => _isRoundCornerSelected;
            set => SetProperty(ref _isRoundCornerSelected, value);
        }

        private Color _materialColor = Colors.White;
        public Color MaterialColor
        {
            get => _materialColor;
            // After the usual SetProperty notification, the colour is saved as a hex string under
            // the "MaterialColor" preference, so the reset to white in ChangeToDefaultValues is
            // saved too.
            set
            {
                SetProperty(ref _materialColor, value);
                _preferences.Set("MaterialColor", value.ToHex());

                OnPropertyChanged(nameof(MaterialColor));
            }
        }

        public bool _isInProgress;

        public bool IsInProgress
        {
            get => _isInProgress;
            set => SetProperty(ref _isInProgress, value);
        }

        /// <summary>
        /// Size including any border or seam allowance, taken from the total transformed bounds
        /// after those are built; unlike ElementHeight, it is never clamped.
        /// </summary>
        public float ElementHeightClone
        {
            get => _elementHeightClone;
            set => SetProperty(ref _elementHeightClone, value);
        }


        public float ElementWidthClone
        {
            get => _elementWidthClone;
            set => SetProperty(ref _elementWidthClone, value);
        }

        public bool _isDefaultSet;
        /// <summary>
        /// ChangeToDefaultValues writes the backing field directly, so no change notification is
        /// raised while the reset runs.
        /// </summary>
        public bool IsDefaultSet
        {
            get => _isDefaultSet;
            set => SetProperty(ref _isDefaultSet, value);
        }

        public bool _isDrawPathSelected;
        public bool IsDrawPathSelected
        {
            get => _isDrawPathSelected;
            set => SetProperty(ref _isDrawPathSelected, value);
        }

        private double _addSeamMarginInMm;
        public double AddSeamMarginInMm
        {
            get => _addSeamMarginInMm;
            set => SetProperty(ref _addSeamMarginInMm, value);
        }

        private double _minimumValue;

        /// <summary>
        /// Lower and upper slider limits for the seam margin: 10 to 20 for metric, 6.35 to 25.4 for
        /// imperial.
        /// </summary>
        public double MinimumValue
        {
            get => _minimumValue;
            set => SetProperty(ref _minimumValue, value);
        }

        private double _maximumValue;
        public double MaximumValue
        {
            get => _maximumValue;
            set => SetProperty(ref _maximumValue, value);
        }

        /// <summary>
        /// Debounce counters, one for each timer-driven edit; each is incremented atomically and
        /// compared inside its timer callback.
        /// </summary>
        int _selectedHeightChangedCounter = 0;
        int _selectedWidthChangedCounter = 0;
        int _transformRotationCounter = 0;
        int _selectedChangedCounter = 0;

        #endregion
        #region Commands
        /// <summary>
        /// Expression-bodied, so every read of a command property creates a new command instance.
        /// </summary>
        public ICommand ToggleHelpMode => new Command(() => { OnToggleHelpMode(); });

        /// <summary>
        /// Can run only while help mode is on; the parameter may be a HelpView.ID value or a
        /// string.
        /// </summary>
        public ICommand HelpCommand => new Command(
            async (helpViewID) =>
            {
                await OnHelp(helpViewID);
            },
            _ => IsInHelpMode);

        public IRelayCommand CloseShapeSelectCommand => new RelayCommand(OnCloseShapeSelectCommand);

        public IRelayCommand ApplyShapeSelectCommand => new RelayCommand(OnApplyShapeSelectCommand);

        public ICommand SelectShapeCommand => new Command<DesignAndShapeCategory>(s => OnShapeSelection(s));

        public ICommand Rotate45 => new Command(() => OnRotate45());

        public ICommand Rotate90 => new Command(() => OnRotate90());

        public ICommand FlipLeftRight => new Command(() => OnFlipLeftRight());

        public ICommand FlipUpDown => new Command(() => OnFlipUpDown());

        public ICommand ToggleDrawPath => new Command(OnToggleDrawPath);

        /// <summary>
        /// The current ElementHeight is passed when the command runs; the resize itself starts only
        /// after the 200 ms debounce.
        /// </summary>
        public ICommand HeightChangedCommand => new Command(() => { OnHeightChangedCommandOnTimer(ElementHeight); });

        public ICommand WidthChangedCommand => new Command(() => { OnWidthChangedCommandOnTimer(ElementWidth); });

        public ICommand BorderOptionChangedCommand => new Command(OnBorderOptionChangedCommand);

        public ICommand RoundOrSharpCommand => new Command(() => RoundOrSharpCornersSelected());

        public ICommand ToggleKeepGrouped => new Command(OnToggleKeepGrouped);

        public ICommand ToggleExcludeHoles => new Command(OnToggleExcludeHoles);

        public ICommand IsMarginChanged => new Command(OnIsMarginChanged);

        #endregion

        /// <summary>
        /// Flipping the flag also updates both help button colours through the IsInHelpMode setter.
        /// </summary>
        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        private void OnShapeSelection(DesignAndShapeCategory shapeOrDesign)
        {
            OnSelectedCornerChanged(shapeOrDesign);
        }

        /// <summary>
        /// Marks only the chosen item as selected, by reference equality, in SampleData. It enables
        /// the advanced tab and clears pathElementToCanvas, so Apply returns only the shape until a
        /// new path is placed. It then resets every border and seam setting.
        /// </summary>
        public void OnSelectedCornerChanged(DesignAndShapeCategory selectedDesignAndShape)
        {
            if (selectedDesignAndShape == null)
            {
                return;
            }
            else
            {
                // SampleData must already be filled; SetData fills it while InitializeAsync
                // enumerates it.
                foreach (DesignAndShapeCategory item in SampleData)
                {
                    item.ItemSelected = item == selectedDesignAndShape;
                }
            }

            SelectedShape = selectedDesignAndShape;
            IsAdvancedTabEnabled = true;
            pathElementToCanvas = null;
            // Reset last, so the picker goes back to "NoBorder" for the newly chosen shape.
            ChangeToDefaultValues();
        }

        /// <summary>
        /// Same selection marking as OnSelectedCornerChanged, but it keeps pathElementToCanvas and
        /// all settings, because it runs only at initialization.
        /// </summary>
        public void OnInitializeChanged(DesignAndShapeCategory selectedDesignAndShape)
        {
            if (selectedDesignAndShape == null)
            {
                return;
            }
            else
            {
                foreach (DesignAndShapeCategory item in SampleData)
                {
                    item.ItemSelected = item == selectedDesignAndShape;
                }
            }

            SelectedShape = selectedDesignAndShape;
            IsAdvancedTabEnabled = true;
        }

        // convert the rotation to individual selected SVG elements
        private void OnRotate45()
        {
            // Elements whose parent is a group are skipped, so the rotation is applied only to
            // elements that are not group children.
            foreach (ICraftingDocumentElement selectedSvgElement in craftingDocument.Elements)
            {
                if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                {
                    RotateIndividually(selectedSvgElement, 45);
                }
            }
            // Adds the 45 degrees to the tracked angle and syncs prevRotationValue, so the next
            // slider change does not rotate these 45 degrees a second time; for example, 30
            // becomes 75.
            prevRotationValue = 45 + ShapetransformRotation;
            ShapetransformRotation = prevRotationValue;
            // Refreshes the snapshot so a border built later starts from the rotated elements.
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Same as OnRotate45 with a 90 degree step; for example, a tracked angle of 75 becomes
        /// 165.
        /// </summary>
        private void OnRotate90()
        {
            foreach (ICraftingDocumentElement selectedSvgElement in craftingDocument.Elements)
            {
                if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                {
                    RotateIndividually(selectedSvgElement, 90);
                }
            }
            prevRotationValue = 90 + ShapetransformRotation;
            ShapetransformRotation = prevRotationValue;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Rotates one element about a pivot shared by every element in the pass, then copies that
        /// element's size into both the displayed and clone sizes. When several elements are
        /// rotated, the sizes left at the end are those of the last one.
        /// </summary>
        public void RotateIndividually(ICraftingDocumentElement selectedSvgElement, double increaseInDegree)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            // The pivot is the centre of the bounds of the first document element whose material
            // colour hex matches pathElementToCanvas, so this needs pathElementToCanvas to be set
            // and an element with that colour to exist.
            var bounds = craftingDocument.Elements.Where(x => x.MaterialColor().Hex == pathElementToCanvas.MaterialColor().Hex).FirstOrDefault().getElementBounds();

            float centerX = bounds.Value.MidX;
            float centerY = bounds.Value.MidY;
            SKPoint center = new SKPoint(centerX, centerY);
            // Converts degrees to radians for SkiaSharp and rotates about the pivot; for example,
            // 45 degrees gives 45 × π / 180 ≈ 0.785 rad.
            SKMatrix rotateMatrix = SKMatrix.CreateRotation((float)(increaseInDegree) * (float)Math.PI / 180, center.X, center.Y);
            selectedSvgElement.TransformElement(rotateMatrix);
            var elementWidth = selectedSvgElement?.getElementWidth();
            var elementHeight = selectedSvgElement?.getElementHeight();

            // The clone keeps the exact size, while UpdateSize clamps the displayed size to 1000.
            UpdateSizeClone((float)elementWidth, (float)elementHeight);
            UpdateSize((float)elementWidth, (float)elementHeight);
        }

        // Common method to be triggered when ShapetransformRotation changes
        public void OnShapeTransformRotationChanged()
        {
            // Calculate the increase in degrees from the previous rotation
            double increaseInDegree = ShapetransformRotation - prevRotationValue;
            // Apply the individual rotation to the selected SVG elements
            foreach (ICraftingDocumentElement selectedSvgElement in craftingDocument.Elements)
            {
                // Rotates by the difference from the last applied angle; for example, a slider
                // move from 45 to 30 gives −15 degrees, not a fresh 30 degrees.
                if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                {
                    RotateIndividually(selectedSvgElement, increaseInDegree);
                }
            }
            // Update the previousRotation for the next rotation event
            prevRotationValue = ShapetransformRotation;
            // Stores the new angle as the base for the next difference before the redraw signal is
            // raised.
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Debounces height input: each call stores its own counter value, and after 200 ms only
        /// the timer whose value is still the latest applies the resize. Calls at 0, 100 and 150 ms
        /// take values 1, 2 and 3, so the first two timers find 3 and do nothing, and one resize
        /// runs at about 350 ms.
        /// </summary>
        [Obsolete]
        public void OnHeightChangedCommandOnTimer(double selectedHeight)
        {
            int localCounter = Interlocked.Increment(ref _selectedHeightChangedCounter);
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (localCounter == _selectedHeightChangedCounter)
                {

                    OnSelectedHeightChanged((float)selectedHeight);
                }
                // Returning false makes the timer fire once only.
                return false; // Don't repeat the timer
            });
        }

        /// <summary>
        /// The same 200 ms debounce as the height path, with its own counter so width and height
        /// input do not cancel each other.
        /// </summary>
        [Obsolete]
        public void OnWidthChangedCommandOnTimer(double selectedWidth)
        {
            int localCounter = Interlocked.Increment(ref _selectedWidthChangedCounter);
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (localCounter == _selectedWidthChangedCounter)
                {
                    OnSelectedWidthChanged((float)selectedWidth);
                }
                return false; // Don't repeat the timer
            });
        }

        /// <summary>
        /// Negative input is ignored; zero goes on to the resize. Any border or seam is removed
        /// first, so only the shape itself is scaled and the frame is then rebuilt around the new
        /// size.
        /// </summary>
        internal void OnSelectedWidthChanged(float selectedWidth)
        {
            if (selectedWidth < 0)
            {
                return;
            }

            if (IsBorderAvailable || IsSeamAllowanceAvailable)
            {
                OnRemoveBorder();
            }

            // Locked: each element's height follows its own aspect ratio. Unlocked: both axes are
            // set to the current ElementWidth and ElementHeight, not to selectedWidth.
            if (TransformLockProportions)
            {
                // change the width of each selected element proportionally to the new width. 
                foreach (var selectedSvgElement in craftingDocument.Elements)
                {
                    if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                    {
                        AdjustDimensionProportionally(selectedSvgElement, selectedWidth, false);
                        var elementWidth = selectedSvgElement?.getElementWidth();
                        var elementHeight = selectedSvgElement?.getElementHeight();
                        UpdateSizeClone((float)elementWidth, (float)elementHeight);
                    }
                }
                SelectedSvgElementCounter++;
                // if beforehand there is a border, it must be recreated. 
                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    // Chooses which frame to rebuild: border if a border was on, otherwise seam
                    // allowance.
                    var isBorder = IsBorderAvailable ? true : false;
                    OnChangeDimension(isBorder);
                }
            }
            else
            {
                foreach (var selectedSvgElement in craftingDocument.Elements)
                {
                    if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                    {
                        // Width first, then height; each call reads fresh bounds, so the height
                        // pass sees the width already changed.
                        AdjustElementSize(selectedSvgElement, ElementWidth, false);
                        AdjustElementSize(selectedSvgElement, ElementHeight, true);
                        var elementWidth = selectedSvgElement?.getElementWidth();
                        var elementHeight = selectedSvgElement?.getElementHeight();
                        UpdateSizeClone((float)elementWidth, (float)elementHeight);
                    }
                }
                // if beforehand there is a border, it must be recreated. 
                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    var isBorder = IsBorderAvailable ? true : false;
                    OnChangeDimension(isBorder);
                }

                SelectedSvgElementCounter++;
            }
        }

        /// <summary>
        /// The mirror of OnSelectedWidthChanged, driven by height; it uses the same removal of the
        /// frame before the resize and the same rebuild after it.
        /// </summary>
        internal void OnSelectedHeightChanged(float selectedHeight)
        {
            if (selectedHeight < 0)
            {
                return;
            }

            if (IsBorderAvailable || IsSeamAllowanceAvailable)
            {
                OnRemoveBorder();
            }

            // Locked: height is set and width follows the aspect ratio; the redraw signal is
            // raised before the border is rebuilt.
            if (TransformLockProportions)
            {
                // change the height of each selected element proportionally to the new height. 
                foreach (var selectedSvgElement in craftingDocument.Elements)
                {
                    if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                    {
                        AdjustDimensionProportionally(selectedSvgElement, selectedHeight, true);
                        var elementWidth = selectedSvgElement?.getElementWidth();
                        var elementHeight = selectedSvgElement?.getElementHeight();
                        UpdateSizeClone((float)elementWidth, (float)elementHeight);
                    }
                }
                SelectedSvgElementCounter++;
                // if beforehand there is a border, it must be recreated. 
                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    var isBorder = IsBorderAvailable ? true : false;
                    OnChangeDimension(isBorder);
                }

            }

            else
            {
                // Unlocked: both bound sizes are applied, as in the width handler.
                foreach (var selectedSvgElement in craftingDocument.Elements)
                {
                    if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                    {
                        AdjustElementSize(selectedSvgElement, ElementWidth, false);
                        AdjustElementSize(selectedSvgElement, ElementHeight, true);
                        var elementWidth = selectedSvgElement?.getElementWidth();
                        var elementHeight = selectedSvgElement?.getElementHeight();
                        UpdateSizeClone((float)elementWidth, (float)elementHeight);
                    }
                }
                // if beforehand there is a border, it must be recreated. 
                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    var isBorder = IsBorderAvailable ? true : false;
                    OnChangeDimension(isBorder);
                }
                SelectedSvgElementCounter++;
            }
        }

        /// <summary>
        /// Clamps each displayed axis on its own to 1000; for example, 1200 × 400 becomes 1000 ×
        /// 400, and the ratio is not kept.
        /// </summary>
        private void UpdateSize(float selectionWidthInMm, float selectionHeightInMm)
        {
            ElementHeight = selectionHeightInMm > 1000 ? 1000 : selectionHeightInMm;
            ElementWidth = selectionWidthInMm > 1000 ? 1000 : selectionWidthInMm;
        }

        /// <summary>
        /// A second tap that ClickHandler counts as a double click is ignored, so the flag is not
        /// flipped twice.
        /// </summary>
        private void OnToggleDrawPath()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            IsDrawPathSelected = !IsDrawPathSelected;

            // Rebuilds the seam allowance, which reads IsDrawPathSelected to decide whether to
            // weld the outline to the shape.
            DrawStitchLine();
        }

        /// <summary>
        /// Mirrors every element that is not a group child horizontally about the shared pivot.
        /// </summary>
        private void OnFlipLeftRight()
        {
            foreach (ICraftingDocumentElement selectedSvgElement in craftingDocument.Elements)
            {
                if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                {
                    FlipElementIndividually(selectedSvgElement, 0);
                }
            }
            // A flip adds 180 to the tracked angle and syncs prevRotationValue, so the rotation
            // slider does not turn the shape afterwards; for example, 45 becomes 225.
            ShapetransformRotation = 180 + ShapetransformRotation;
            prevRotationValue = ShapetransformRotation;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Mirrors one element in place: pos 0 negates X, any other value negates Y. It uses the
        /// same colour-matched pivot lookup as RotateIndividually, so pathElementToCanvas must be
        /// set.
        /// </summary>
        public void FlipElementIndividually(ICraftingDocumentElement selectedSvgElement, int pos)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            var bounds = craftingDocument.Elements.Where(x => x.MaterialColor().Hex == pathElementToCanvas.MaterialColor().Hex).FirstOrDefault().getElementBounds();

            float centerX = bounds.Value.MidX;
            float centerY = bounds.Value.MidY;

            SKPoint center = new SKPoint(centerX, centerY);

            // Moves the pivot to the origin, scales there and moves back, so the centre stays
            // fixed; Concat(a, b) applies b first.
            SKMatrix translateToOriginMatrix = SKMatrix.CreateTranslation(-center.X, -center.Y);
            SKMatrix scaleMatrix = pos == 0 ? SKMatrix.CreateScale(-1, 1) : SKMatrix.CreateScale(1, -1);
            SKMatrix translateBackMatrix = SKMatrix.CreateTranslation(center.X, center.Y);
            // With pivot (50, 20) and pos 0, the point (60, 20) becomes (40, 20).
            SKMatrix flipMatrix = SKMatrix.Concat(translateBackMatrix, SKMatrix.Concat(scaleMatrix, translateToOriginMatrix));
            selectedSvgElement.TransformElement(flipMatrix);
        }

        /// <summary>
        /// Vertical counterpart of OnFlipLeftRight, with the same 180 degree update to the tracked
        /// angle.
        /// </summary>
        private void OnFlipUpDown()
        {
            foreach (ICraftingDocumentElement selectedSvgElement in craftingDocument.Elements)
            {
                if (selectedSvgElement.Parent == null || !selectedSvgElement.Parent.IsGroupType())
                {
                    FlipElementIndividually(selectedSvgElement, 1);
                }
            }
            ShapetransformRotation = 180 + ShapetransformRotation;
            prevRotationValue = ShapetransformRotation;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// On Android and Windows, a tap in help mode opens the cancel button's help instead of
        /// closing. Otherwise the modal is popped with no result, and only when a Shell page has a
        /// modal on its stack.
        /// </summary>
        private async void OnCloseShapeSelectCommand()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                if (IsInHelpMode)
                {
                    await OnHelp(HelpView.ID.helpid_crafting_machine_basic_shape_popup_cancel_button);
                    return;
                }
            }
            if (Application.Current.MainPage is Shell shell && shell.CurrentPage.Navigation.ModalStack.Any())
            {
                await _navigation.PopModalAsync();
            }
        
        }

        /// <summary>
        /// In help mode on Android or Windows, shows the apply button's help instead. Otherwise it
        /// pops the modal with a result whose shape depends on what was edited.
        /// </summary>
        private async void OnApplyShapeSelectCommand()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                if (IsInHelpMode)
                {
                    await OnHelp(HelpView.ID.helpid_crafting_machine_basic_shape_popup_apply_button);
                    return;
                }
            }
            // Nothing is returned unless the current Shell page has a modal on its stack.
            if (Application.Current.MainPage is Shell shell && shell.CurrentPage.Navigation.ModalStack.Any())
            {
                // With no placed path, or with the shape tab showing, only the chosen shape is
                // returned, under ShapesResultKey.
                if (pathElementToCanvas == null || IsShapeTabVisible)
                {
                    await _navigation.PopModalAsync(new Dictionary<string, object> { { ShapesResultKey, SelectedShape } });
                }

                else
                {
                    // Takes a list of the current elements at the time of the tap, so later
                    // document changes do not alter the returned list.
                    List<ICraftingDocumentElement> newShapeElement = craftingDocument?.Elements?.ToList();
                    bool isBorderGroupedBool = IsAddborderGroupedToggled;
                    Dictionary<string, object> dic = new Dictionary<string, object> { { NewShapesResultKey, newShapeElement }, { "IsBorderGrouped", isBorderGroupedBool } };

                    // With a border, the grouping flag is returned next to the elements; for the
                    // no-border and seam options, the document itself is returned next to them.
                    if (SelectedPickerItem.IndexValue == "AddBorder")
                    {
                        newShapeElement = craftingDocument?.Elements?.ToList();
                        dic = new Dictionary<string, object> { { NewShapesResultKey, newShapeElement }, { "IsBorderGrouped", isBorderGroupedBool } };
                        await _navigation.PopModalAsync(dic);
                    }

                    else
                    {
                        dic = new Dictionary<string, object> { { NewShapesResultKey, newShapeElement }, { "CraftingDocument", craftingDocument } };
                        await _navigation.PopModalAsync(dic);
                    }
                }
            }          
        }

        #region HelpCommand

        /// <summary>
        /// Ignores double clicks and accepts either a HelpView.ID value or a plain string id. After
        /// either form, help mode is set off, so even the toggle id ends with help mode off.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            if (helpViewID is HelpView.ID hid)
            {
                string sid = hid.ToString();
                await ProcessHelpCmd(sid);
                IsInHelpMode = false;
            }
            if (helpViewID is string sid2)
            {
                await ProcessHelpCmd(sid2);
                IsInHelpMode = false;
            }
        }

        /// <summary>
        /// One reserved id toggles help mode instead of opening a popup. Any other id is passed to
        /// the help popup under IdUrlKey, and exceptions from building or showing it are swallowed.
        /// </summary>
        async Task ProcessHelpCmd(string sid3)
        {
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>()
                {
                    { HelpButtonDialogViewModel.IdUrlKey, sid3}
                };
                // The preferences service is taken from the current application's MAUI service
                // provider, not from the injected field.
                var popup = HelpButtonPopupViewModel.GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<IPreferences>());
                await popup.GeneratePopup(parameters);
            }
            catch
            {
                // do nothing
            }
        }

        #endregion

        #region SetDataMethods

        /// <summary>
        /// Lazy iterator: nothing, including the reset of SampleData, runs until it is enumerated.
        /// It yields one task, not yet started, for each drawable shape, and the caller must start
        /// each task. Items are added to SampleData as the loop goes on, so enumerating it fully is
        /// what fills the list and picks the first shape.
        /// </summary>
        public IEnumerable<Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>> SetData(
            CraftingSampleOrShapeItem.EItemType itemType)
        {
            var service = _samplesOrShapesService;

            // Only shape items are taken from the service.
            var sampleItems = service.EnumerateItems().Where(x => x.ItemType == CraftingSampleOrShapeItem.EItemType.shape);

            string pngGreyHexString = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVQIW2NgAAIAAAUAAR4f7BQAAAAASUVORK5CYII=";
            // These decoded bytes become the first image of every item, until its thumbnail task
            // replaces it.
            byte[] nullPng = Convert.FromBase64String(pngGreyHexString);

            int count = 1;
            bool isUIInDarkMode = false;

            // Read once, so every item gets the same dark-mode flag.
            isUIInDarkMode = Application.Current.RequestedTheme == AppTheme.Dark;

            // A new collection replaces the old list, so running this again starts the list from
            // empty.
            SampleData = new System.Collections.ObjectModel.ObservableCollection<DesignAndShapeCategory>();

            foreach (var item in sampleItems)
            {
                // The stream factories copy the bytes with ToArray, so each image load gets its
                // own stream over a fresh array.
                var itemData = new DesignAndShapeCategory(null, null)
                {
                    PreviewImage = item.ItemFilePath,
                    ItemName = item.Name,
                    SamplesPathData = item.SamplesPathData,
                    ImageSourceLight = ImageSource.FromStream(() => new MemoryStream(nullPng.ToArray())),
                    ImageSourceDark = ImageSource.FromStream(() => new MemoryStream(nullPng.ToArray())),
                    ItemSelected = false,
                    IsUIInDarkMode = isUIInDarkMode
                };


                DesignAndShapeListItemlID = HelpView.ID.helpid_crafting_machine_basic_shape_list_items;

                // Display names become running numbers starting at 1, replacing item.Name set just
                // above.
                itemData.ItemName = (count++).ToString();

                // Two separate elements from the first path string are made so that the light and
                // dark thumbnails each render their own element; SamplesPathData needs at least
                // one entry.
                var pathElement1 = ElementFactory.CreateCutPathWithSvgPathData(item.SamplesPathData[0], new CraftingDocumentRGB() { r = 170, g = 129, b = 172 });
                var pathElement2 = ElementFactory.CreateCutPathWithSvgPathData(item.SamplesPathData[0], new CraftingDocumentRGB() { r = 170, g = 129, b = 172 });

                if (pathElement1 is ICraftingElementDrawable drawable1 &&
                    pathElement2 is ICraftingElementDrawable drawable2)
                {

                    // Built as a cold task so the caller decides when rendering runs; each renders
                    // a 64 × 64 PNG with the fast encoder.
                    var task = new Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>(() =>
                    {
                        var pngEtc1 = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(new[] { (pathElement1, drawable1) }, (64, 64), encoderOptions: CcmThumbnailHelper.MakePngFastEncoder());
                        var pngEtc2 = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(new[] { (pathElement2, drawable2) }, (64, 64), encoderOptions: CcmThumbnailHelper.MakePngFastEncoder());

                        // If either render gives no bytes, the task returns null and the item
                        // keeps its first image.
                        if (pngEtc1.Item1 != null && pngEtc2.Item1 != null)
                        {
                            var retVal = (itemData, ImageSource.FromStream(() => new MemoryStream(pngEtc1.Item1)), ImageSource.FromStream(() => new MemoryStream(pngEtc2.Item1)));
                            return retVal;
                        }
                        return null;
                    });

                    // Only drawable items give a task, but every item is still added to SampleData
                    // below.
                    yield return task;
                }

                SampleData.Add(itemData);
            }
            // The first listed shape becomes the selection, so that InitializeAsync can mark it.
            if (SampleData.Count() > 0)
            {
                SelectedShape = SampleData.FirstOrDefault();
            }
        }

        /// <summary>
        /// Order matters: SetData is fully enumerated first, so SampleData and SelectedShape are
        /// set before the selection is marked and before any thumbnail renders. The thumbnail loop
        /// then always runs on the main thread.
        /// </summary>
        public async Task InitializeAsync()
        {
            // The returned parameters are discarded here.
            _navigation.GetParameters();

            var selectedItemType = CraftingSampleOrShapeItem.EItemType.sample;
            // Starts the border option at "NoBorder".
            SelectedPickerItem = PickerItemSource.FirstOrDefault();

            // ToArray runs the whole SetData loop now, filling SampleData and collecting every
            // cold task.
            var tasks = SetData(selectedItemType)?.ToArray();
            Func<Task> task = async () =>
            {
                // Tasks start one at a time and each is awaited before the next starts, so only
                // one thumbnail is rendered at once; the results are written back to each item's
                // image sources.
                foreach (var t in tasks)
                {
                    (DesignAndShapeCategory, ImageSource, ImageSource)? value;
                    t.Start();
                    value = await t;
                    if (value is not null)
                    {
                        value.Value.Item1.ImageSourceLight = value.Value.Item2!;
                        value.Value.Item1.ImageSourceDark = value.Value.Item3!;
                    }
                }
            };

            // Marks the first shape as selected and enables the advanced tab, without resetting
            // the settings.
            if (SelectedShape is not null)
            {
                OnInitializeChanged(SelectedShape);
            }

            // Already on the UI thread: run the loop directly; otherwise marshal it there, so the
            // image sources are always set on the main thread.
            if (MainThread.IsMainThread)
            {
                await task();
                return;
            }

            await MainThread.InvokeOnMainThreadAsync(async () => await task());
        }
        #endregion

        /// <summary>
        /// One border picker entry: a font icon glyph, a localized label and the fixed key that the
        /// handlers compare.
        /// </summary>
        public class ShapeDropDownModel
        {
            public string Icon { get; set; }

            public string Text { get; set; }

            public string IndexValue { get; set; }
        }

        /// <summary>
        /// Scales one element so the changed axis takes the new value and the other follows its own
        /// aspect ratio. The displayed size is updated first, and then the element is scaled about
        /// its centre. Zero-size axes take the fallback branches below.
        /// </summary>
        private void AdjustDimensionProportionally(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm, bool isHeight)
        {
            if (selectedSvgElement == null) return;

            // Bounds are read before any change, so the scale keeps this centre fixed.
            var bounds = selectedSvgElement.getElementBounds();
            var elementWidth = selectedSvgElement.getElementWidth();
            var elementHeight = selectedSvgElement.getElementHeight();
            float newSizeFinalWidth = 0;
            float newSizeFinalHeight = 0;
            float aspectRatio = 0f;

            // Avoid division by zero or negative size
            // Proceed only if elementHeight and elementWidth are not zero

            if (elementHeight != 0 && elementWidth != 0)
            {
                // For example, width 100 and height 50 give aspect ratio 2.
                aspectRatio = elementWidth / elementHeight;

                if (!isHeight)
                {
                    // change the width proportionally 
                    newSizeFinalWidth = newDimensionInMm == 0.1f ? elementWidth + 0.1f : newDimensionInMm;
                    // A requested width of exactly 0.1 instead grows the current width by 0.1, so
                    // 100 becomes 100.1. Otherwise a new width of 60 with ratio 2 gives height 30.
                    newSizeFinalHeight = newSizeFinalWidth / aspectRatio;
                }
                else
                {
                    // change the height proportionally 
                    newSizeFinalHeight = newDimensionInMm == 0.1f ? elementHeight + 0.1f : newDimensionInMm;
                    // The same rule for height: a requested height of 40 with ratio 2 gives width
                    // 80.
                    newSizeFinalWidth = newSizeFinalHeight * aspectRatio;
                }

                // Updates the displayed size before scaling, then copies the clamped displayed
                // values into the clone.
                UpdateSize(newSizeFinalWidth, newSizeFinalHeight);
                UpdateSizeClone(ElementWidth, ElementHeight);
            }
            // there are some shapes with zero dimensions
            else if ((elementHeight == 0 && elementWidth == 0) ||
                     (elementWidth == 0 && !isHeight) ||
                     (elementHeight == 0 && isHeight))
            {
                // Nothing to scale along a zero axis, and a zero axis gives no aspect ratio.
                return;
            }
            else if (elementWidth == 0 && isHeight)
            {
                // A zero width with a height change scales only the height, with no proportion to
                // keep.
                AdjustElementSize(selectedSvgElement, newDimensionInMm, true);
                return;
            }
            else if (elementHeight == 0 && !isHeight)
            {
                AdjustElementSize(selectedSvgElement, newDimensionInMm, false);
                return;
            }

            // Only the nonzero case reaches this; for example, 100 × 50 going to 60 × 30 scales
            // both axes by 0.6.
            ApplyScaleTransformation(selectedSvgElement, newSizeFinalWidth / elementWidth, newSizeFinalHeight / elementHeight, bounds);
        }

        /// <summary>
        /// Non-proportional scaling of one axis about the element's centre; the other axis keeps a
        /// factor of 1.
        /// </summary>
        private void AdjustElementSize(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm, bool isHeight)
        {
            if (selectedSvgElement == null) return;

            var bounds = selectedSvgElement.getElementBounds();

            // Uses the current bounds of the element, not ElementWidth or ElementHeight.
            var dimensionSize = isHeight ? bounds.Value.Height : bounds.Value.Width;
            // A zero bounds dimension would give an infinite or NaN scale factor, so that axis is
            // left as it is.
            if (dimensionSize == 0) return;
            // For example, a bounds width of 80 with a new width of 120 gives a factor of 1.5 on
            // X.
            float scaleFactor = newDimensionInMm / dimensionSize;
            float scaleX = isHeight ? 1 : scaleFactor;
            float scaleY = isHeight ? scaleFactor : 1;

            ApplyScaleTransformation(selectedSvgElement, scaleX, scaleY, bounds);
        }

        /// <summary>
        /// Scales about the centre of the given bounds: move the centre to the origin, scale, then
        /// move back. Does nothing without bounds.
        /// </summary>
        private void ApplyScaleTransformation(ICraftingDocumentElement selectedSvgElement, float scaleX, float scaleY, SKRect? bounds)
        {
            if (selectedSvgElement == null || !bounds.HasValue) return;

            float centerX = bounds.Value.MidX;
            float centerY = bounds.Value.MidY;
            SKPoint center = new SKPoint(centerX, centerY);

            SKMatrix translateToOriginMatrix = SKMatrix.CreateTranslation(-center.X, -center.Y);
            SKMatrix scaleMatrix = SKMatrix.CreateScale(scaleX, scaleY);
            SKMatrix translateBackMatrix = SKMatrix.CreateTranslation(center.X, center.Y);
            // Concat applies its second argument first, so the order is translate, scale,
            // translate back. With centre (50, 20) and a factor of 2 on X, (60, 20) becomes (70,
            // 20).
            SKMatrix transformationMatrix = SKMatrix.Concat(translateBackMatrix, SKMatrix.Concat(scaleMatrix, translateToOriginMatrix));

            selectedSvgElement.TransformElement(transformationMatrix);
        }

        /// <summary>
        /// Debounces rotation slider changes with the same 200 ms counter pattern, so only the
        /// final angle is applied, as one delta from prevRotationValue.
        /// </summary>
        [Obsolete]
        internal void OnTransformRotationChangedOnTimer()
        {

            int localCounter = Interlocked.Increment(ref _transformRotationCounter);
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (localCounter == _transformRotationCounter)
                {
                    OnShapeTransformRotationChanged();
                }
                return false; // Don't repeat the timer
            });
        }

        /// <summary>
        /// Applies the chosen border option. A full reset runs for "NoBorder"; for the other
        /// options the reset keeps the picker, and the flags are set after the reset because the
        /// reset clears them.
        /// </summary>
        public async void OnBorderOptionChangedCommand()
        {
            // Removes any frame and resets everything, including the picker, back to the first
            // entry.
            if (SelectedPickerItem.IndexValue == "NoBorder")
            {
                IsBorderAvailable = false;
                IsSeamAllowanceAvailable = false;
                OnRemoveBorder();
                ChangeToDefaultValues();
            }

            else if (SelectedPickerItem.IndexValue == "AddBorder")
            {
                // Sets the progress flag through a background task that posts to the main thread;
                // the delay inside the posted action is not awaited.
                await Task.Run(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsInProgress = true;
                        Task.Delay(300);
                    });
                });

                // Passing true keeps the picker on "AddBorder" while the other settings go back to
                // their defaults.
                ChangeToDefaultValues(true);
                OnRemoveBorder();
                // Flags are set before CreateBorder so that later resizes know a border must be
                // rebuilt.
                IsBorderAvailable = true;
                IsSeamAllowanceAvailable = false;
                CreateBorder();
            }

            else if (SelectedPickerItem.IndexValue == "AddSeamAllowance")
            {
                // Same sequence as the border option, but it ends by building a seam allowance.
                await Task.Run(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsInProgress = true;
                        Task.Delay(300);
                    });
                });

                ChangeToDefaultValues(true);
                OnRemoveBorder();
                IsBorderAvailable = false;
                IsSeamAllowanceAvailable = true;
                CreateSeamAllowance();
            }

            else
            {
                // An unknown key turns off both flags and leaves the document as it is.
                IsBorderAvailable = false;
                IsSeamAllowanceAvailable = false;
            }
        }

        private void OnToggleKeepGrouped()
        {
            IsAddborderGroupedToggled = !IsAddborderGroupedToggled;
        }


        private void OnToggleExcludeHoles()
        {
            ExcludeHolesSwitch = !ExcludeHolesSwitch;
        }

        public void RoundOrSharpCornersSelected()
        {
            IsRoundCornerSelected = !IsRoundCornerSelected;
        }

        #region Border

        /// <summary>
        /// Debounces margin edits by 200 ms with its own counter and then rebuilds the border; this
        /// path always calls CreateBorder, even when a seam allowance is active.
        /// </summary>
        [Obsolete]
        private void OnIsMarginChanged()
        {
            int localCounter = Interlocked.Increment(ref _selectedChangedCounter);
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (localCounter == _selectedChangedCounter)
                {
                    CreateBorder();
                }
                return false; // Don't repeat the timer
            });
        }

        /// <summary>
        /// Builds a border preview with the current margin, hole, grouping, corner and colour
        /// settings, then sets the clone size from the total bounds of all elements, border
        /// included.
        /// </summary>
        public async void CreateBorder()
        {
            // Shows progress on the main thread before the border work runs.
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = true;
                });

            });

            // After a reset, the snapshot is taken once from the current document, so later
            // rebuilds keep working from that snapshot.
            if (isFirstExecution)
            {
                ElementsClone = craftingDocument.Elements;
                isFirstExecution = false;
            }

            var borderat = new CraftingBorderAlgorithm()
            {
                AddBorderMarginInMm = AddBorderMarginInMm,
                ExcludeHolesSwitch = ExcludeHolesSwitch,
                IsAddBorderGroupedToggled = IsAddborderGroupedToggled,
                IsRoundCorner = IsRoundCornerSelected,
                MaterialColorAsHexString = MaterialColor.ToHex(),
                Document = craftingDocument,
                ElementsCloneBorder = ElementsClone,
            };

            // A false result from the preview raises one extra redraw signal; the final signal
            // below is raised in both cases.
            if (!borderat.CreateBorderPreview(tuple => { }))
            {
                SelectedSvgElementCounter++;
            }

            // On Windows only, a 300 ms pause comes before progress is cleared.
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                await Task.Delay(300);
            }

            IsInProgress = false;

            // With no bounds, falls back to a zero rectangle, so the clone size becomes 0 × 0.
            SKRect totalBounds = craftingDocument.Elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
            UpdateSizeClone(totalBounds.Width, totalBounds.Height);
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Ungroups first by welding without grouping, then asks the algorithm to remove the border
        /// using the snapshot; the same path also removes a seam allowance.
        /// </summary>
        private void OnRemoveBorder()
        {
            OnUnGroupElements();
            var borderat = new CraftingBorderAlgorithm()
            {
                Document = craftingDocument,
                ElementsCloneBorder = ElementsClone,
            };

            borderat.RemoveBorder();
            SelectedSvgElementCounter++;
        }

        #endregion

        /// <summary>
        /// Restores the border and seam settings, the colour and the margin limits for the current
        /// unit. Passing true keeps the picker selection, which the add-border and add-seam paths
        /// need. It also sets isFirstExecution so that the next build takes a new snapshot.
        /// </summary>
        public void ChangeToDefaultValues(bool isPickerSet = false)
        {
            // Raised for the whole reset and lowered at the end, without change notifications.
            _isDefaultSet = true;

            AddBorderMarginInMm = 5;
            ExcludeHolesSwitch = false;
            IsAddborderGroupedToggled = true;
            IsBorderAvailable = false;
            IsSeamAllowanceAvailable = false;

            if (!isPickerSet)
            {
                SelectedPickerItem = PickerItemSource.FirstOrDefault();
            }

            // Also saves white to preferences through the MaterialColor setter.
            MaterialColor = Colors.White;
            IsRoundCornerSelected = true;

            // Metric gives limits 10 to 20 and a seam of 10; imperial gives 6.35 to 25.4 and a
            // seam of 6.35.
            var isMetric = MeasurementUnits == MeasurementUnitsEnum.Metric;
            MaximumValue = isMetric ? 20 : 25.4;
            MinimumValue = isMetric ? 10 : 6.35;

            AddSeamMarginInMm = isMetric ? 10 : 6.35;
            IsDrawPathSelected = false;
            isFirstExecution = true;
            _isDefaultSet = false;
        }

        // w&h value
        private void UpdateSizeClone(float selectionWidthInMm, float selectionHeightInMm)
        {
            // Stores the exact size, with no 1000 clamp, unlike UpdateSize.
            ElementHeightClone = selectionHeightInMm;
            ElementWidthClone = selectionWidthInMm;
        }

        #region SeamAllowance

        /// <summary>
        /// Builds a seam allowance at AddSeamMarginInMm with sharp corners, grouping and a fixed
        /// colour. Unless the draw path option is on, the allowance is then welded to the shape
        /// into one outline.
        /// </summary>
        public async void CreateSeamAllowance()
        {
            // Ungrouping comes first so the allowance is built around separate paths.
            OnUnGroupElements();

            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = true;
                });
            });

            // Takes the snapshot once after a reset, as in CreateBorder.
            if (isFirstExecution)
            {
                ElementsClone = craftingDocument.Elements;
                isFirstExecution = false;
            }

            // The margin comes from AddSeamMarginInMm, not the border margin, and IsDrawPath
            // passes the draw path option to the algorithm.
            var borderat = new CraftingBorderAlgorithm()
            {
                AddBorderMarginInMm = AddSeamMarginInMm,
                IsAddBorderGroupedToggled = true,
                IsRoundCorner = false,
                MaterialColorAsHexString = "aa81ac",
                Document = craftingDocument,
                IsSeamAllowance = true,
                IsDrawPath = IsDrawPathSelected,
                ElementsCloneBorder = ElementsClone,
            };

            if (!borderat.CreateBorderPreview(tuple => { }))
            {
                SelectedSvgElementCounter++;
            }

            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                await Task.Delay(300);
            }

            // Welding is skipped in draw path mode, so the shape and the allowance stay separate
            // elements.
            if (!IsDrawPathSelected)
            {
                OnWeldSelectedPaths();
            }

            IsInProgress = false;
            // Bounds are taken after welding so the clone size matches what is shown.
            SKRect totalBounds = craftingDocument.Elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);

            // width and height with border value here
            UpdateSizeClone(totalBounds.Width, totalBounds.Height);
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Replaces the document with the result of welding with the flag set to true; the redraw
        /// signal follows so the view shows the merged outline.
        /// </summary>
        private void OnWeldSelectedPaths()
        {
            // merging the border and original creation to fast stitch
            var newDocument = CraftingDocument.Create().WeldSelectedPathsWithoutSelection(craftingDocument, true);
            craftingDocument = newDocument;
            SelectedSvgElementCounter++;
        }

        private void OnUnGroupElements()
        {
            // The same weld call with the flag set to false, used before border removal and seam
            // creation; it also replaces the document, but raises no redraw signal.
            var newDocument = CraftingDocument.Create().WeldSelectedPathsWithoutSelection(craftingDocument, false);
            craftingDocument = newDocument;
        }

        /// <summary>
        /// Shows progress, then rebuilds the seam allowance; CreateSeamAllowance itself does not
        /// remove an existing allowance first.
        /// </summary>
        private async void DrawStitchLine()
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = true;
                    Task.Delay(300);
                });
            });
            CreateSeamAllowance();
        }

        #endregion

        /// <summary>
        /// Constructor-time subset of ChangeToDefaultValues: only the margin limits and the seam
        /// margin, chosen by the stored unit.
        /// </summary>
        private void SetDefaultValues()
        {
            var isMetric = MeasurementUnits == MeasurementUnitsEnum.Metric;
            MaximumValue = isMetric ? 20 : 25.4;
            MinimumValue = isMetric ? 10 : 6.35;
            AddSeamMarginInMm = isMetric ? 10 : 6.35;
        }


        /// <summary>
        /// Shows progress, removes the current frame and rebuilds it, so the border or seam fits
        /// the new size.
        /// </summary>
        private void OnChangeDimension(bool isBorder)
        {
            IsInProgress = true;
            OnRemoveBorder();

            // check if it is Border or not
            HandleDimensionChange(isBorder);
        }

        /// <summary>
        /// Handles the dimension change based on the boolean parameter.
        /// </summary>
        private void HandleDimensionChange(bool isBorder)
        {
            // True rebuilds the border with the border settings; false rebuilds the seam allowance
            // with its own margin and fixed options.
            if (isBorder)
            {
                CreateBorder();
            }
            else
            {
                // Add seam.
                CreateSeamAllowance();
            }
        }

        /// <summary>
        /// Pairs a list of document elements with a flag saying whether the border is grouped.
        /// </summary>
        public class BorderModel
        {
            public List<ICraftingDocumentElement> CraftingDocumentElements { get; set; }

            public bool IsBorderGroupedBool { get; set; }
        }
    }
}
