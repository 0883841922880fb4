/*
 * Lets the user pick a basic shape, then resize, rotate, flip and outline it with a border or seam
 * allowance before handing the result back through modal navigation. InitializeAsync fills
 * SampleData from the samples-or-shapes service and then runs one unstarted thumbnail task per
 * shape, one after another, swapping each placeholder image for a rendered one. The transform and
 * border methods act on craftingDocument, either editing it in place or replacing it with a new
 * document. After each change they increment SelectedSvgElementCounter so listeners redraw.
 * Height, width, rotation and margin edits pass through 200 ms debounce timers, and the apply
 * command pops the modal with either the chosen shape or the edited elements.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Windows.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using SkiaSharp;

namespace Cyvarix.Crafting.ViewModels
{
    public class CommonShapesViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation parameter key that carries SelectedShape when the apply command closes the
        /// modal with only a shape choice.
        /// </summary>
        public static readonly string ShapesResultKey = "ShapesResultKey";
        /// <summary>
        /// Navigation parameter key that carries the list of edited elements when the apply command
        /// closes the modal after editing on the advanced tab.
        /// </summary>
        public static readonly string NewShapesResultKey = "NewShapesResultKey";
        private readonly IApi _api;
        private readonly IPageDialogService _dialog;
        private readonly II18n _i18n;
        private readonly INavigationService _navigation;
        private ICraftingSamplesOrShapesService _samplesOrShapesService;
        private readonly IPreferences _preferences;
        private bool _isUpdating;
        internal AdvancedShapesTab _advancedPage;
        /// <summary>
        /// Document that every transform and the border algorithm act on; it stays null until
        /// assigned from outside. OnWeldSelectedPaths and OnUnGroupElements replace it with a new
        /// instance, so any reference to the earlier document no longer sees later edits.
        /// </summary>
        public ICraftingDocument craftingDocument;
        public ICraftingDocument craftingDocumentClone;
        /// <summary>
        /// Element set handed to CraftingBorderAlgorithm as ElementsCloneBorder. Rotations and
        /// flips assign it, and so does the first border or seam build after isFirstExecution is
        /// reset. It is assigned craftingDocument.Elements as returned, without calling ToList.
        /// </summary>
        public IEnumerable<ICraftingDocumentElement> ElementsClone;
        private const float DefaultElementSizeMM = 300f;
        /// <summary>
        /// Element whose material colour hex picks the pivot element for rotations and flips, so it
        /// must be set before those run. While it is null, the apply command returns only
        /// SelectedShape. Selecting another shape clears it.
        /// </summary>
        public ICraftingDocumentElement pathElementToCanvas;
        private bool _isAdvancedTabVisible;
        /// <summary>
        /// Starts as an empty category so bindings have an object before SetData selects the first
        /// real shape.
        /// </summary>
        public DesignAndShapeCategory SelectedShape { get; set; } = new DesignAndShapeCategory(null, null);
        /// <summary>
        /// Sizes shown to the user. UpdateSize caps them at 1000, while the Clone pair below holds
        /// the measured size without a cap.
        /// </summary>
        private float _elementHeight = 300.0f;
        private float _elementWidth = 300.0f;
        private float _elementHeightClone = 300.0f;
        private float _elementWidthClone = 300.0f;
        /// <summary>
        /// Has no meaning as a number: each increment raises a property change that tells listeners
        /// the document changed and must be redrawn.
        /// </summary>
        private int _selectedSvgElementCounter;

        private ShapeDropDownModel _selectedPickerItem;

        private bool _isShapeTabVisible = true;


        private bool _transformLockProportions = true;
        private double _shapetransformRotation;
        /// <summary>
        /// Rotation already applied to the elements. OnShapeTransformRotationChanged rotates only
        /// by the difference between ShapetransformRotation and this value, so the same angle is
        /// never applied twice.
        /// </summary>
        public double prevRotationValue;

        bool _IsInHelpMode;
        public SKRect bounds;
        private ICollection<DesignAndShapeCategory> _sampleData;
        private HelpView.ID _designAndShapeListItemlID;

        public bool IsElementHeightWidthChanged = false;

        private const string CraftingUnitsKey = "unit_Crafting";

        private bool _isAdvancedTabEnabled = false;

        private bool _isBorderAvailable = false;
        private bool _isSeamAllowanceAvailable = false;
        private bool _excludeHolesSwitch;
        /// <summary>
        /// These three fields are public and back properties, so writing them directly raises no
        /// change notification. ChangeToDefaultValues does this with _isDefaultSet.
        /// </summary>
        public bool _isInProgress = false;
        public bool _isDefaultSet = false;
        public bool _isDrawPathSelected = false;
        private double _addSeamMarginInMm;
        private bool _isAddborderGroupedToggled = true;
        /// <summary>
        /// Default border margin; ChangeToDefaultValues restores the same 5.0.
        /// </summary>
        private double _addBorderMarginInMm = 5.0;
        private bool _isRoundCornerSelected = true;
        private Microsoft.Maui.Graphics.Color _materialColor = Colors.White;
        /// <summary>
        /// Slider limits for the seam margin. SetDefaultValues and ChangeToDefaultValues set them
        /// from the unit preference.
        /// </summary>
        private double _minimumValue;
        private double _maximumValue;

        /// <summary>
        /// Debounce counters, one for each timed action. Each request increments one and captures
        /// the result, and when its timer fires it acts only if no newer request has incremented
        /// the counter since.
        /// </summary>
        private int _selectedHeightChangedCounter;
        private int _selectedWidthChangedCounter;
        private int _transformRotationCounter;
        private int _selectedChangedCounter;

        /// <summary>
        /// Builds the picker options before anything else, because later resets select their first
        /// entry. Then it applies the unit-dependent margin defaults once.
        /// </summary>
        public CommonShapesViewModel(
            INavigationService navigation,
            IPreferences preferences,
            II18n i18n,
            IAnalytics analytics,
            ICraftingSamplesOrShapesService samplesOrShapesService
        ) : base(analytics)
        {
            _navigation = navigation;
            _preferences = preferences;
            _i18n = i18n;
            _samplesOrShapesService = samplesOrShapesService;
            PickerItemSource = MakePickerItemSource();
            SetDefaultValues();
        }

        double toleranceForDimensionScaling => 1e-6;

        /// <summary>
        /// Holds the three border options in the order NoBorder, AddBorder, AddSeamAllowance. Every
        /// FirstOrDefault on this collection relies on NoBorder being first.
        /// </summary>
        public ICollection<ShapeDropDownModel> PickerItemSource { get; set; }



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
        /// Only this class can write it, so outside code can watch it for redraw signals but cannot
        /// raise one.
        /// </summary>
        public int SelectedSvgElementCounter
        {
            get => _selectedSvgElementCounter;
            private set => SetProperty(ref _selectedSvgElementCounter, value);
        }

        /// <summary>
        /// HeightChangedCommand reads this value when it runs and passes it on to the debounce.
        /// UpdateSize writes it capped at 1000.
        /// </summary>
        public float ElementHeight
        {
            get => _elementHeight;
            set
            {
                SetProperty(ref _elementHeight, value);
            }
        }
        /// <summary>
        /// WidthChangedCommand reads this value when it runs. Both branches of the size handlers
        /// use it for the width axis.
        /// </summary>
        public float ElementWidth
        {
            get => _elementWidth;
            set
            {
                SetProperty(ref _elementWidth, value);
            }
        }


        /// <summary>
        /// Total rotation shown to the user. Rotate and flip commands add to it, and the debounced
        /// rotation handler turns the elements by how far it has moved from prevRotationValue.
        /// </summary>
        public double ShapetransformRotation
        {
            get => _shapetransformRotation;
            set
            {
                SetProperty(ref _shapetransformRotation, value);
            }
        }

        /// <summary>
        /// Also raises change notifications for both help button colours, because they are computed
        /// from this flag and have no setters of their own.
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

        public Color HelpButtonBackgroundColor =>
            IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground");

        public Color HelpButtonIconColor =>
            IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;

        public bool TransformLockProportions
        {
            get => _transformLockProportions;
            set => SetProperty(ref _transformLockProportions, value);
        }

        public ICollection<DesignAndShapeCategory> SampleData
        {
            get => _sampleData;
            set => SetProperty(ref _sampleData, value);
        }

        public HelpView.ID DesignAndShapeListItemlID
        {
            get => _designAndShapeListItemlID;
            set => SetProperty(ref _designAndShapeListItemlID, value);
        }

        /// <summary>
        /// Reads the preference on every access. A missing key falls back to "mm" and so gives
        /// Metric; any stored value other than exactly "mm" gives Imperial.
        /// </summary>
        public MeasurementUnitsEnum MeasurementUnits =>
            _preferences.Get(CraftingUnitsKey, "mm") == "mm"
                ? MeasurementUnitsEnum.Metric
                : MeasurementUnitsEnum.Imperial;

        public bool IsAdvancedTabEnabled
        {
            get => _isAdvancedTabEnabled;
            set => SetProperty(ref _isAdvancedTabEnabled, value);
        }

        public ShapeDropDownModel SelectedPickerItem
        {
            get => _selectedPickerItem;
            set => SetProperty(ref _selectedPickerItem, value);
        }

        /// <summary>
        /// The IndexValue strings are compared literally in OnBorderOptionChangedCommand and
        /// OnApplyShapeSelectCommand, so they must stay in step with those switches. Each label
        /// uses a localized string with an English fallback.
        /// </summary>
        public ICollection<ShapeDropDownModel> MakePickerItemSource()
        {
            return new[]
            {
                new ShapeDropDownModel
                {
                    Icon = FontIcons.None,
                    Text = _i18n.GetString2(LanguageKeys.common_shape_no_border, "No Border", null), IndexValue = "NoBorder"
                },
                new ShapeDropDownModel
                {
                    Icon = FontIcons.Border_offset,
                    Text = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_add_border, "Add Border", null),
                    IndexValue = "AddBorder"
                },
                new ShapeDropDownModel
                {
                    Icon = FontIcons.Seam_allowance_44,
                    Text = _i18n.GetString2(LanguageKeys.common_shape_add_seam_allowance, "Add Seam Allowance", null),
                    IndexValue = "AddSeamAllowance"
                }
            };
        }


        /// <summary>
        /// Set when a border is present. The size handlers check it to remove the border before
        /// scaling and to rebuild it afterwards.
        /// </summary>
        public bool IsBorderAvailable
        {
            get => _isBorderAvailable;
            set => SetProperty(ref _isBorderAvailable, value);
        }

        /// <summary>
        /// The seam allowance counterpart of IsBorderAvailable; at most one of the two is set by
        /// OnBorderOptionChangedCommand.
        /// </summary>
        public bool IsSeamAllowanceAvailable
        {
            get => _isSeamAllowanceAvailable;
            set => SetProperty(ref _isSeamAllowanceAvailable, value);
        }


        public bool IsAddborderGroupedToggled
        {
            get => _isAddborderGroupedToggled;
            set => SetProperty(ref _isAddborderGroupedToggled, value);
        }

        public bool ExcludeHolesSwitch
        {
            get => _excludeHolesSwitch;
            set => SetProperty(ref _excludeHolesSwitch, value);
        }

        public double AddBorderMarginInMm
        {
            get => _addBorderMarginInMm;
            set => SetProperty(ref _addBorderMarginInMm, value);
        }

        public bool IsRoundCornerSelected
        {
            get => _isRoundCornerSelected;
            set => SetProperty(ref _isRoundCornerSelected, value);
        }


        /// <summary>
        /// Every set stores the colour as hex in preferences, including the reset to white in
        /// ChangeToDefaultValues. It also raises a second change notification after SetProperty.
        /// CreateBorder passes this colour to the border algorithm.
        /// </summary>
        public Color MaterialColor
        {
            get => _materialColor;
            set
            {
                SetProperty(ref _materialColor, value);
                _preferences.Set("MaterialColor", value.ToHex());
                OnPropertyChanged(nameof(MaterialColor));
            }
        }

        public bool IsInProgress
        {
            get => _isInProgress;
            set => SetProperty(ref _isInProgress, value);
        }

        /// <summary>
        /// Measured size of the shape without the 1000 cap. After a border or seam is built, this
        /// includes the border through the total transformed bounds.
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


        /// <summary>
        /// One entry of the border option picker; the handlers read only IndexValue, while Icon and
        /// Text are for display.
        /// </summary>
        public class ShapeDropDownModel
        {
            public string Icon { get; set; }
            public string Text { get; set; }
            public string IndexValue { get; set; }
        }

        /// <summary>
        /// True only while ChangeToDefaultValues runs, because that method writes the backing field
        /// directly at its start and end.
        /// </summary>
        public bool IsDefaultSet
        {
            get => _isDefaultSet;

            set => SetProperty(ref _isDefaultSet, value);
        }

        public bool IsDrawPathSelected
        {
            get => _isDrawPathSelected;
            set => SetProperty(ref _isDrawPathSelected, value);
        }

        public double AddSeamMarginInMm
        {
            get => _addSeamMarginInMm;
            set => SetProperty(ref _addSeamMarginInMm, value);
        }


        /// <summary>
        /// Pairs a list of document elements with the flag for whether a border is kept grouped
        /// with them.
        /// </summary>
        public class BorderModel
        {
            public List<ICraftingDocumentElement> CraftingDocumentElements { get; set; }
            public bool IsBorderGroupedBool { get; set; }
        }

        public double MinimumValue
        {
            get => _minimumValue;
            set => SetProperty(ref _minimumValue, value);
        }

        public double MaximumValue
        {
            get => _maximumValue;
            set => SetProperty(ref _maximumValue, value);
        }

        /// <summary>
        /// Each command property builds a new command object every time it is read instead of
        /// caching one.
        /// </summary>
        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());
        /// <summary>
        /// Can execute only while help mode is on. It accepts either a HelpView.ID or a string id,
        /// and OnHelp handles both.
        /// </summary>
        public ICommand HelpCommand => new Command<object>(async (helpViewID) => await OnHelp(helpViewID),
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
        /// The current ElementHeight or ElementWidth is captured when the command runs, and the
        /// debounced handler uses that captured value.
        /// </summary>
        public ICommand HeightChangedCommand => new Command(() => OnHeightChangedCommandOnTimer(ElementHeight));
        public ICommand WidthChangedCommand => new Command(() => OnWidthChangedCommandOnTimer(ElementWidth));

        public ICommand BorderOptionChangedCommand => new Command(OnBorderOptionChangedCommand);
        public ICommand RoundOrSharpCommand => new Command(() => RoundOrSharpCornersSelected());

        public ICommand ToggleKeepGrouped => new Command(OnToggleKeepGrouped);
        public ICommand ToggleExcludeHoles => new Command(OnToggleExcludeHoles);

        public ICommand IsMarginChanged => new Command(OnIsMarginChanged);

        void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        /// <summary>
        /// A tap on a list item is treated the same as a change of the selected shape.
        /// </summary>
        void OnShapeSelection(DesignAndShapeCategory shapeOrDesign)
        {
            OnSelectedCornerChanged(shapeOrDesign);
        }

        /// <summary>
        /// Marks only the tapped item as selected by comparing every item in SampleData, which must
        /// already be filled, against it with ==. Clearing pathElementToCanvas makes the apply
        /// command return the shape itself, and the border options are reset to their defaults.
        /// </summary>
        public void OnSelectedCornerChanged(DesignAndShapeCategory selectedDesignAndShape)
        {
            if (selectedDesignAndShape == null)
            {
                return;
            }

            // Set Sample or Shape as either selected or unselected, depending on whether it is the one that the user has selected.
            foreach (var item in SampleData)
                item.ItemSelected = item == selectedDesignAndShape;

            SelectedShape = selectedDesignAndShape;
            IsAdvancedTabEnabled = true;
            pathElementToCanvas = null;
            ChangeToDefaultValues();
        }

        /// <summary>
        /// Same selection marking as OnSelectedCornerChanged, but it leaves pathElementToCanvas and
        /// the border options alone. InitializeAsync uses it to mark the first shape without
        /// resetting anything.
        /// </summary>
        public void OnInitializeChanged(DesignAndShapeCategory selectedDesignAndShape)
        {
            if (selectedDesignAndShape == null)
            {
                return;
            }

            // Set Sample or Shape as either selected or unselected, depending on whether it is the one that the user has selected.
            foreach (var item in SampleData)
                item.ItemSelected = item == selectedDesignAndShape;

            SelectedShape = selectedDesignAndShape;
            IsAdvancedTabEnabled = true;
        }

        /// <summary>
        /// Rotates each element that has no parent, or whose parent is not a group, so children of
        /// groups are not rotated on their own.
        /// </summary>
        void OnRotate45()
        {
            foreach (var svgElement in craftingDocument.Elements)
                if (svgElement.Parent == null ||
                    !svgElement.Parent.IsGroupType())
                    RotateIndividually(svgElement, 45);
            // prevRotationValue is updated before ShapetransformRotation, so a rotation-change
            // handler started by the new value sees a zero difference. For example, 30 becomes 75
            // in both, and nothing is rotated twice. The angle is never wrapped, so 330 becomes
            // 375.
            prevRotationValue = 45 + ShapetransformRotation;
            ShapetransformRotation = prevRotationValue;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        void OnRotate90()
        {
            foreach (var svgElement in craftingDocument.Elements)
                if (svgElement.Parent == null ||
                    !svgElement.Parent.IsGroupType())
                    RotateIndividually(svgElement, 90);

            prevRotationValue = 90 + ShapetransformRotation;

            ShapetransformRotation = prevRotationValue;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// All elements turn around the centre of one shared element: the first one whose material
        /// colour hex matches pathElementToCanvas. Because they share that pivot, the parts of a
        /// shape keep their positions relative to each other. pathElementToCanvas must be set
        /// before this runs.
        /// </summary>
        public void RotateIndividually(ICraftingDocumentElement selectedSvgElement, double increaseInDegree)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            var paths = craftingDocument.Elements.Where(x =>
                    (x.MaterialColor().Hex == pathElementToCanvas.MaterialColor().Hex))
                .FirstOrDefault();
            SKRect? bounds = paths.getElementBounds();

            var midX = bounds.Value.MidX;
            var midY = bounds.Value.MidY;

            var pivot = new SKPoint(midX, midY);
            // SkiaSharp expects radians, so degrees are converted: 45 becomes about 0.785. The
            // overload with a pivot rotates about the point (midX, midY) rather than the origin.
            var rotationMatrix = SKMatrix.CreateRotation((float)increaseInDegree * (float)Math.PI / 180f, pivot.X, pivot.Y);

            // Apply the final matrix to the element
            selectedSvgElement.TransformElement(rotationMatrix);

            var width = selectedSvgElement?.getElementWidth();
            var height = selectedSvgElement?.getElementHeight();

            // Both size pairs are set from this element alone, so when several elements rotate,
            // the last one's size is what remains.
            UpdateSizeClone(width.Value, height.Value);
            UpdateSize(width.Value, height.Value);
        }


        /// <summary>
        /// Applies only the change since the last applied rotation. For example, if
        /// prevRotationValue is 45 and the slider now reads 90, each element turns a further 45
        /// degrees, and then 90 is recorded.
        /// </summary>
        public void OnShapeTransformRotationChanged()
        {
            var rotationIncrease = ShapetransformRotation - prevRotationValue;
            foreach (var svgElement in craftingDocument.Elements)
                if (svgElement.Parent == null ||
                    !svgElement.Parent.IsGroupType())
                    RotateIndividually(svgElement,
                        rotationIncrease);

            prevRotationValue = ShapetransformRotation;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }


        /// <summary>
        /// Debounces height edits. Calls at 0, 50 and 100 ms produce ticks 1, 2 and 3. The first
        /// two timers find the counter at 3 and do nothing, and only tick 3 applies its height at
        /// about 300 ms. Returning false stops each timer after one firing.
        /// </summary>
        [Obsolete]
        public void OnHeightChangedCommandOnTimer(double selectedHeight)
        {
            var tick = Interlocked.Increment(ref _selectedHeightChangedCounter);
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var result = false;

                if (tick == _selectedHeightChangedCounter)
                    OnSelectedHeightChanged((float)selectedHeight);


                return result;
            });
        }

        [Obsolete]
        public void OnWidthChangedCommandOnTimer(double selectedWidth)
        {
            var tick = Interlocked.Increment(ref _selectedWidthChangedCounter);
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var result = false;
                if (tick == _selectedWidthChangedCounter)
                    OnSelectedWidthChanged((float)selectedWidth);

                return result;
            });
        }


        /// <summary>
        /// Ignores negative widths. An existing border or seam allowance is removed first so
        /// scaling measures the bare shape. The availability flags stay set, so the matching
        /// outline is rebuilt at the end.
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


            // With proportions locked, only the new width is used and each element's height
            // follows its own aspect ratio.
            if (TransformLockProportions)
            {
                foreach (var svgElement in craftingDocument.Elements)
                    if (svgElement.Parent == null ||
                        !svgElement.Parent.IsGroupType())
                    {
                        AdjustDimensionProportionally(svgElement, selectedWidth, false);
                        var width = svgElement?.getElementWidth();
                        var height = svgElement?.getElementHeight();

                        UpdateSizeClone(width.Value, height.Value);
                    }

                SelectedSvgElementCounter++;

                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    // True rebuilds a border and false rebuilds a seam allowance, depending on
                    // which flag is set.
                    var message = IsBorderAvailable ? true : false;
                    OnChangeDimension(message);
                }
            }
            else
            {
                // Without the lock, each element is scaled on both axes to the current
                // ElementWidth and ElementHeight, width first. The width passed in is not used in
                // this branch.
                foreach (var svgElement in craftingDocument.Elements)
                    if (svgElement.Parent == null ||
                        !svgElement.Parent.IsGroupType())
                    {
                        AdjustElementSize(svgElement, ElementWidth, false);
                        AdjustElementSize(svgElement, ElementHeight, true);

                        var width = svgElement?.getElementWidth();
                        var height = svgElement?.getElementHeight();

                        UpdateSizeClone(width.Value, height.Value);
                    }

                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    var message = IsBorderAvailable ? true : false;
                    OnChangeDimension(message);
                }

                SelectedSvgElementCounter++;
            }
        }


        /// <summary>
        /// Mirrors OnSelectedWidthChanged with height as the driving dimension when proportions are
        /// locked.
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


            if (TransformLockProportions)
            {
                foreach (var svgElement in craftingDocument.Elements)
                    if (svgElement.Parent == null || !svgElement.Parent.IsGroupType()) 
                    {
                        AdjustDimensionProportionally(svgElement, selectedHeight, true);
                        var width = svgElement?.getElementWidth();
                        var height = svgElement?.getElementHeight();

                        UpdateSizeClone(width.Value, height.Value);
                    }

                SelectedSvgElementCounter++;

                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    var message = IsBorderAvailable ? true : false;
                    OnChangeDimension(message);
                }
            }
            else
            {
                // Without the lock, both axes again come from the current properties rather than
                // from selectedHeight.
                foreach (var svgElement in craftingDocument.Elements)
                    if (svgElement.Parent == null ||
                        !svgElement.Parent.IsGroupType())
                    {
                        AdjustElementSize(svgElement, ElementWidth, false);
                        AdjustElementSize(svgElement, ElementHeight, true);

                        var width = svgElement?.getElementWidth();
                        var height = svgElement?.getElementHeight();

                        UpdateSizeClone(width.Value, height.Value);
                    }

                if (IsBorderAvailable || IsSeamAllowanceAvailable)
                {
                    var message = IsBorderAvailable ? true : false;
                    OnChangeDimension(message);
                }

                SelectedSvgElementCounter++;
            }
        }


        /// <summary>
        /// Caps each displayed dimension at 1000, so 1200 is shown as 1000. There is no lower bound
        /// here.
        /// </summary>
        private void UpdateSize(float selectionWidthInMm, float selectionHeightInMm)
        {
            ElementHeight = selectionHeightInMm > 1000 ? 1000 : selectionHeightInMm;
            ElementWidth = selectionWidthInMm > 1000 ? 1000 : selectionWidthInMm;
        }

        /// <summary>
        /// A double click is ignored. Otherwise the draw-path flag is flipped and the seam
        /// allowance is rebuilt with the new flag, whatever the picker currently shows.
        /// </summary>
        void OnToggleDrawPath()
        {
            if (ClickHandler.Instance.IsDoubleClick()) return;
            IsDrawPathSelected = !IsDrawPathSelected;
            DrawStitchLine();
        }

        /// <summary>
        /// Mirrors each top-level or ungrouped element horizontally about the shared pivot. The
        /// shown rotation gains 180, and prevRotationValue follows it, so the rotation handler does
        /// not turn the elements again.
        /// </summary>
        void OnFlipLeftRight()
        {
            foreach (var svgElement in craftingDocument.Elements)
                if (svgElement.Parent == null ||
                    !svgElement.Parent.IsGroupType())
                    FlipElementIndividually(svgElement, 0);
            ShapetransformRotation = 180 + ShapetransformRotation;
            prevRotationValue = ShapetransformRotation;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// pos 0 mirrors across the vertical axis through the pivot, and any other value mirrors
        /// across the horizontal axis. The pivot is chosen the same way as in RotateIndividually,
        /// so pathElementToCanvas must be set.
        /// </summary>
        public void FlipElementIndividually(ICraftingDocumentElement selectedSvgElement, int pos)
        {
            if (selectedSvgElement == null)
            {
                return;
            }

            var paths = craftingDocument.Elements.Where(x =>
                    (x.MaterialColor().Hex == pathElementToCanvas.MaterialColor().Hex))
                .FirstOrDefault();
            SKRect? bounds = paths.getElementBounds();

            var midX = bounds.Value.MidX;
            var midY = bounds.Value.MidY;

            var pivot = new SKPoint(midX, midY);

            var translationMatrix = SKMatrix.CreateTranslation(-pivot.X, -pivot.Y);
            var fliphoritonalScalingMatrix =
                pos == 0 ? SKMatrix.CreateScale(-1, 1) : SKMatrix.CreateScale(1, -1); //flipping based on pos
            var inversetranslationMatrix = SKMatrix.CreateTranslation(pivot.X, pivot.Y);

            // SKMatrix.Concat(a, b) maps points through b first, so this moves the pivot to the
            // origin, mirrors, then moves back. With pivot (50,20), point (60,20) becomes (10,0),
            // then (-10,0), then (40,20).
            var combinedMatrix = SKMatrix.Concat(inversetranslationMatrix,
                SKMatrix.Concat(fliphoritonalScalingMatrix, translationMatrix));

            // Apply the final matrix to the element
            selectedSvgElement.TransformElement(combinedMatrix);
        }

        void OnFlipUpDown()
        {
            foreach (var svgElement in craftingDocument.Elements)

                if (svgElement.Parent == null ||
                    !svgElement.Parent.IsGroupType())
                    FlipElementIndividually(svgElement, 1);


            ShapetransformRotation = 180 + ShapetransformRotation;
            prevRotationValue = ShapetransformRotation;
            ElementsClone = craftingDocument.Elements;
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// On Android and WinUI, help mode turns the tap into the help entry for the cancel button
        /// instead of closing. Otherwise the modal is popped only when the shell's current page has
        /// a modal on its stack.
        /// </summary>
        private async void OnCloseShapeSelectCommand()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                if (IsInHelpMode)
                {
                    await OnHelp(HelpView.ID.helpid_crafting_machine_basic_shape_popup_cancel_button);
                    return;
                }

            {
                if (Application.Current.MainPage is Shell shell && shell.CurrentPage.Navigation.ModalStack.Any())
                    await _navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Uses the same help-mode interception as close. When nothing is placed on the canvas or
        /// the shape tab is visible, it returns only SelectedShape. Otherwise it returns the
        /// current elements with either the grouped flag or the whole document.
        /// </summary>
        private async void OnApplyShapeSelectCommand()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                if (IsInHelpMode)
                {
                    await OnHelp(HelpView.ID.helpid_crafting_machine_basic_shape_popup_apply_button);
                    return;
                }

            {
                if (Application.Current.MainPage is Shell shell && shell.CurrentPage.Navigation.ModalStack.Any())
                    if (pathElementToCanvas == null || IsShapeTabVisible)
                    {
                        await _navigation.PopModalAsync(new Dictionary<string, object>
                        {
                            { ShapesResultKey, SelectedShape }
                        });
                    }
                    else
                    {
                        var result = craftingDocument?.Elements?.ToList();
                        var isGrouped = IsAddborderGroupedToggled;

                        var dict = new Dictionary<string, object>
                        {
                            { NewShapesResultKey, result },
                            { "IsBorderGrouped", isGrouped }
                        };


                        // SelectedPickerItem must be non-null here. The AddBorder choice sends the
                        // grouped flag, and the other choices send the document alongside the
                        // elements.
                        if (SelectedPickerItem.IndexValue == "AddBorder")
                        {
                            result = craftingDocument?.Elements?.ToList();
                            dict = new Dictionary<string, object>
                            {
                                { NewShapesResultKey, result },
                                { "IsBorderGrouped", isGrouped }
                            };
                            await _navigation.PopModalAsync(dict);
                        }
                        else
                        {
                            dict = new Dictionary<string, object>
                            {
                                { NewShapesResultKey, result },
                                { "CraftingDocument", craftingDocument }
                            };
                            await _navigation.PopModalAsync(dict);
                        }
                    }
            }
        }


        /// <summary>
        /// Accepts an enum id, which is turned into its name, or a string id. A double click is
        /// ignored. Showing help turns help mode off so the next tap acts normally again.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            if (ClickHandler.Instance.IsDoubleClick()) return;
            if (helpViewID is HelpView.ID)
            {
                var helpID = (HelpView.ID)helpViewID;
                var sid = helpID.ToString();
                await Trigger_HelpButton_actions(sid);
                IsInHelpMode = false;
            }

            if (helpViewID is string)
            {
                var sid = helpViewID as string;
                await Trigger_HelpButton_actions(sid);
                IsInHelpMode = false;
            }
        }

        /// <summary>
        /// Static, so every instance of this view model shares it. ChangeToDefaultValues sets it to
        /// true, and the next border or seam build then captures ElementsClone and clears it.
        /// </summary>
        static bool isFirstExecution = true;

        /// <summary>
        /// The special id toggles help mode instead of opening a popup. Otherwise preferences are
        /// resolved from the application's service provider and the help popup is shown for the id.
        /// Any exception is caught and ignored.
        /// </summary>
        private async Task Trigger_HelpButton_actions(string sid3)
        {
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }

            try
            {
                var serviceProvider = Application.Current.Handler.MauiContext.Services;
                var preferences = serviceProvider.GetService<IPreferences>();
                var generate_help_popup = HelpButtonPopupViewModel.GenerateVM(preferences);
                var dict = new Dictionary<string, object>
                {
                    { HelpButtonDialogViewModel.IdUrlKey, sid3 }
                };
                await generate_help_popup.GeneratePopup(dict);
            }
            catch
            {
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until it is enumerated. InitializeAsync calls
        /// ToArray, which rebuilds SampleData and adds every shape during that call. Only items of
        /// type shape are taken from the service. The yielded tasks are created but not started,
        /// and the caller must start them.
        /// </summary>
        public IEnumerable<Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>> SetData(
            CraftingSampleOrShapeItem.EItemType itemType)
        {
            var items = _samplesOrShapesService.EnumerateItems()
                .Where(x => x.ItemType == CraftingSampleOrShapeItem.EItemType.shape);

            const string base64 =
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVQIW2NgAAIAAAUAAR4f7BQAAAAASUVORK5CYII=";

            // These bytes are decoded once. Each placeholder ImageSource opens a fresh
            // MemoryStream over its own copy, so every load can read from the start.
            byte[] nullPng = Convert.FromBase64String(base64);
            int count = 1;

            var isUIInDarkMode = false;
            {
                // The theme is read once for the whole list, so items made in this call all share
                // the same dark-mode flag.
                isUIInDarkMode = Application.Current.RequestedTheme == AppTheme.Dark;
            }

            SampleData = new ObservableCollection<DesignAndShapeCategory>();
            foreach (var item in items)
            {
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

                // Overwrites the name from the service with a 1-based position, so the first shape
                // is named "1", the second "2", and so on.
                itemData.ItemName = (count++).ToString();

                // Builds two separate path elements from the item's first path string, one for
                // each thumbnail, so the two renderings never share an element. Each item must
                // have at least one entry in SamplesPathData.
                var pathElement1 = CraftingDocumentNS.ElementFactory.CreateCutPathWithSvgPathData(
                    item.SamplesPathData[0], new CraftingDocumentNS.CraftingDocumentRGB()
                    {
                        r = 0xAA,
                        g = 0x81,
                        b = 0xAC
                    });
                var pathElement2 = CraftingDocumentNS.ElementFactory.CreateCutPathWithSvgPathData(
                    item.SamplesPathData[0], new CraftingDocumentNS.CraftingDocumentRGB()
                    {
                        r = 0xAA,
                        g = 0x81,
                        b = 0xAC
                    });


                CreateThumbnailTask(itemData, pathElement1, pathElement2, out var task);

                // An item whose elements cannot be drawn yields no task and keeps its placeholder
                // images, but it is still added to SampleData.
                if (task != null)
                    yield return task;

                SampleData.Add(itemData);
            }

            // Selects the first shape when the list is not empty, so SelectedShape is a real item
            // after enumeration.
            if (SampleData.Count() > 0) SelectedShape = SampleData.FirstOrDefault();
        }

        /// <summary>
        /// Both elements must be drawable, or the out task is null. The task is unstarted. When
        /// run, it renders each element to a 64 by 64 PNG and returns null if either render
        /// produced no bytes, which leaves the placeholders in place.
        /// </summary>
        internal static void CreateThumbnailTask(DesignAndShapeCategory itemData,
            ICraftingDocumentElement pathElement1, ICraftingDocumentElement pathElement2,
            out Task<(DesignAndShapeCategory, ImageSource, ImageSource)?> task)
        {
            var drawable1 = pathElement1 as ICraftingElementDrawable;
            var drawable2 = pathElement2 as ICraftingElementDrawable;
            if (drawable1 == null || drawable2 == null)
            {
                task = null;
                return;
            }

            task = new Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>(() =>
            {
                var pngEtc1 = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(
                    new[] { (pathElement1, drawable1) }, (64, 64), null, CcmThumbnailHelper.MakePngFastEncoder());
                var pngEtc2 = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(
                    new[] { (pathElement2, drawable2) }, (64, 64), null, CcmThumbnailHelper.MakePngFastEncoder());

                if (pngEtc1.Item1 != null && pngEtc2.Item1 != null)
                    return (itemData,
                        ImageSource.FromStream(() => new MemoryStream(pngEtc1.Item1)),
                        ImageSource.FromStream(() => new MemoryStream(pngEtc2.Item1)));

                return null;
            });
        }

        /// <summary>
        /// Resolves the item's file path against the service folder. It gives no task when the path
        /// is null or the file does not exist when the task is created. The task reads the file as
        /// CCM, renders every drawable element into one 64 by 64 PNG, and uses it for both the
        /// light and dark images.
        /// </summary>
        internal static void CreateFileThumbnailTask(CraftingSampleOrShapeItem item, DesignAndShapeCategory itemData,
            ICraftingSamplesOrShapesService service,
            out Task<(DesignAndShapeCategory, ImageSource, ImageSource)?> task)
        {
            var filePath = item.ItemFilePath;
            if (filePath == null)
            {
                task = null;
                return;
            }

            var folderPath = service.FolderPath;
            filePath = Path.Combine(folderPath, item.ItemFilePath);
            if (!File.Exists(filePath))
            {
                task = null;
                return;
            }

            task = new Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>(() =>
            {
                using (var stream = File.OpenRead(filePath))
                {
                    if (stream == null)
                        return null;

                    var document = CraftingDocumentNS.CraftingDocument.Create();
                    document.OpenCCM(stream);
                    var elements = document.RootElement.Enumerate()
                        .Where(x => x is ICraftingElementDrawable)
                        .Select(x => (x, x as ICraftingElementDrawable))
                        .ToArray();

                    var pngEtc = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(
                        elements, (64, 64), null, CcmThumbnailHelper.MakePngFastEncoder());

                    if (pngEtc.Item1 != null)
                        return (itemData,
                            ImageSource.FromStream(() => new MemoryStream(pngEtc.Item1)),
                            ImageSource.FromStream(() => new MemoryStream(pngEtc.Item1)));
                }

                return null;
            });
        }

        /// <summary>
        /// Order matters here. The picker is set to NoBorder, then SetData fills SampleData and
        /// selects the first shape, then that shape is marked selected. Only after that do the
        /// thumbnail tasks run.
        /// </summary>
        public async Task InitializeAsync()
        {
            _navigation.GetParameters();

            var itemType = CraftingSampleOrShapeItem.EItemType.sample;

            //Sets none as the default dropdown item for the shape border
            SelectedPickerItem = PickerItemSource.FirstOrDefault();

            var tasks = SetData(itemType).ToArray();

            // Starts each thumbnail task and awaits it before starting the next, so thumbnails
            // appear one at a time. A null result leaves that item's placeholders in place.
            var task = new Func<Task>(async () =>
            {
                foreach (var task in tasks)
                {
                    task.Start();
                    var x = await task;
                    if (x != null)
                    {
                        x.Value.Item1.ImageSourceLight = x.Value.Item2;
                        x.Value.Item1.ImageSourceDark = x.Value.Item3;
                    }
                }
            });

            if (SelectedShape != null) OnInitializeChanged(SelectedShape);

            // The loop is run on the main thread, called directly if already there or marshalled
            // otherwise, so the image properties it assigns are changed there.
            if (MainThread.IsMainThread)
                await task();
            else
                await MainThread.InvokeOnMainThreadAsync(async () => { await task(); });
        }

        /// <summary>
        /// Keeps the element's aspect ratio. For a 200 by 100 element, the ratio is 2; a requested
        /// height of 50 gives a width of 100 and a scale of 0.5 on both axes. A request of exactly
        /// 0.1 instead grows the chosen axis by 0.1.
        /// </summary>
        private void AdjustDimensionProportionally(ICraftingDocumentElement selectedSvgElement,
            float newDimensionInMm, bool isHeight)
        {
            if (selectedSvgElement is null)
            {
                return;
            }

            var bounds = selectedSvgElement.getElementBounds();
            var currentWidth = selectedSvgElement.getElementWidth();
            var currentHeight = selectedSvgElement.getElementHeight();
            var ResultWidth = 0f;
            var ResultHeight = 0f;
            var AspectRatio = 0f;
            // When both sides are non-zero, the displayed size is updated (capped at 1000), and
            // the clone size is then copied from those capped values.
            if (!(currentHeight == 0 || currentWidth == 0))
            {
                AspectRatio = currentWidth / currentHeight;

                if (isHeight)
                {
                    ResultHeight = newDimensionInMm == 0.1f ? currentHeight + 0.1f : newDimensionInMm;
                    ResultWidth = ResultHeight * AspectRatio;
                }
                else
                {
                    ResultWidth = newDimensionInMm == 0.1f ? currentWidth + 0.1f : newDimensionInMm;
                    ResultHeight = ResultWidth / AspectRatio;
                }

                UpdateSize(ResultWidth, ResultHeight);
                UpdateSizeClone(ElementWidth, ElementHeight);
            }
            else if (((currentWidth == 0 && currentHeight == 0)
                      || (currentWidth == 0 && isHeight == false)
                      || (currentHeight == 0 && isHeight == true)))
            {
                return;
            }
            else if ((currentWidth == 0 && isHeight == true))
            {
                AdjustElementSize(selectedSvgElement, newDimensionInMm, true);
                return;
            }
            else if ((currentHeight == 0 && isHeight == false))
            {
                AdjustElementSize(selectedSvgElement, newDimensionInMm, false);
                return;
            }

            // Scales about the element's own centre, unlike rotations, which use the shared pivot.
            ApplyScaleTransformation(selectedSvgElement, (ResultWidth / currentWidth), ResultHeight / currentHeight,
                bounds);
        }

        /// <summary>
        /// Scales only one axis. For example, a width of 200 set to 300 gives a scale of 1.5 on X
        /// and 1 on Y.
        /// </summary>
        private void AdjustElementSize(ICraftingDocumentElement selectedSvgElement, float newDimensionInMm,
            bool isHeight)
        {
            if (selectedSvgElement is null)
            {
                return;
            }

            var bounds = selectedSvgElement.getElementBounds();
            var currentDimension = isHeight ? bounds.Value.Height : bounds.Value.Width;
            // A zero current dimension would give an infinite or NaN scale, because float division
            // does not throw, so that axis is left as it is.
            if (currentDimension == 0)
            {
                return;
            }
            var scale = newDimensionInMm / currentDimension;
            var scaleX = isHeight ? 1 : scale;
            var scaleY = isHeight ? scale : 1;

            ApplyScaleTransformation(selectedSvgElement, scaleX, scaleY, bounds);
        }

        /// <summary>
        /// Scales about the centre of the given bounds so that the centre stays in place. With
        /// centre (100,50) and scaleX 2, point (150,50) becomes (50,0), then (100,0), then
        /// (200,50). Null element or bounds do nothing.
        /// </summary>
        private void ApplyScaleTransformation(ICraftingDocumentElement selectedSvgElement, float scaleX, float scaleY,
            SKRect? bounds)
        {
            if (selectedSvgElement is null || bounds is null)
            {
                return;
            }

            var midX = bounds.Value.MidX;
            var midY = bounds.Value.MidY;

            var pivot = new SKPoint(midX, midY);

            var translationMatrix = SKMatrix.CreateTranslation(-pivot.X, -pivot.Y);
            var scalingMatrix = SKMatrix.CreateScale(scaleX, scaleY);
            var inversetranslationMatrix = SKMatrix.CreateTranslation(pivot.X, pivot.Y);

            var combinedMatrix = SKMatrix.Concat(inversetranslationMatrix,
                SKMatrix.Concat(scalingMatrix, translationMatrix));
            selectedSvgElement.TransformElement(combinedMatrix);
        }


        /// <summary>
        /// Debounces rotation edits the same way as the size timers, so only the last change within
        /// 200 ms rotates the elements.
        /// </summary>
        [Obsolete]
        internal void OnTransformRotationChangedOnTimer()
        {
            var tick = Interlocked.Increment(ref _transformRotationCounter);
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var result = false;

                if (tick == _transformRotationCounter)
                    OnShapeTransformRotationChanged();


                return result;
            });
        }

        /// <summary>
        /// Runs on picker changes. NoBorder clears both flags, removes any outline and resets every
        /// option, including the picker itself. The other two keep the picker, and they set their
        /// flags only after the reset, because ChangeToDefaultValues clears them.
        /// </summary>
        public async void OnBorderOptionChangedCommand()
        {
            switch (SelectedPickerItem.IndexValue)
            {
                case "NoBorder":
                    IsBorderAvailable = false;
                    IsSeamAllowanceAvailable = false;
                    OnRemoveBorder();
                    ChangeToDefaultValues();
                    break;
                case "AddBorder":
                {
                    await Task.Run(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsInProgress = true;
                            Task.Delay(300);
                        });
                    });

                    // The reset comes before removal so the new border starts from default margin,
                    // colour and corners. Any earlier border or seam is removed before the new one
                    // is built.
                    ChangeToDefaultValues(true);
                    OnRemoveBorder();
                    IsBorderAvailable = true;
                    IsSeamAllowanceAvailable = false;
                    CreateBorder();
                    break;
                }
                case "AddSeamAllowance":
                {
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
                    break;
                }
                // An unknown IndexValue clears both flags but leaves the document as it is.
                default:
                    IsBorderAvailable = false;
                    IsSeamAllowanceAvailable = false;
                    break;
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


        /// <summary>
        /// Debounces margin edits. The action that runs after 200 ms is CreateBorder.
        /// </summary>
        [Obsolete]
        void OnIsMarginChanged()
        {
            var tick = Interlocked.Increment(ref _selectedChangedCounter);
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var result = false;

                if (tick == _selectedChangedCounter)
                    CreateBorder();


                return result;
            });
        }

        /// <summary>
        /// async void, so callers cannot await it. The spinner is turned on by a post to the main
        /// thread. The first run after a reset captures ElementsClone, and the algorithm then gets
        /// the current margin, holes, grouping, corner and colour options.
        /// </summary>
        public async void CreateBorder()
        {
            // Showing SpinnerView
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() => { IsInProgress = true; });
            });

            if (isFirstExecution)
            {
                ElementsClone = craftingDocument.Elements;
                isFirstExecution = false;
            }


            var creatingBorders = new CraftingBorderAlgorithm
            {
                AddBorderMarginInMm = AddBorderMarginInMm,
                ExcludeHolesSwitch = ExcludeHolesSwitch,
                IsAddBorderGroupedToggled = IsAddborderGroupedToggled,
                IsRoundCorner = IsRoundCornerSelected,
                MaterialColorAsHexString = MaterialColor.ToHex(),
                Document = craftingDocument,
                ElementsCloneBorder = ElementsClone
            };
            var doupdate = creatingBorders.CreateBorderPreview(_ => { });

            // When CreateBorderPreview returns false, the counter is bumped an extra time here,
            // before the final bump below.
            if (!doupdate)
                SelectedSvgElementCounter++;

            // On WinUI the spinner stays up 300 ms longer before it is hidden.
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                await Task.Delay(300);

            // Removing SpinnerView
            IsInProgress = false;
            // The clone size becomes the bounds of all elements including the new border. An empty
            // result falls back to a zero rect, giving 0 by 0.
            var totalBounds = craftingDocument.Elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
            UpdateSizeClone(totalBounds.Width, totalBounds.Height);

            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Elements are ungrouped first, which replaces craftingDocument. Then the algorithm
        /// removes the border using ElementsClone, followed by a redraw signal.
        /// </summary>
        private void OnRemoveBorder()
        {
            // Until the advanced tab holds a shape there is no document, so no border to remove.
            if (craftingDocument == null)
                return;
            OnUnGroupElements();
            var creatingBorders = new CraftingBorderAlgorithm
            {
                Document = craftingDocument, ElementsCloneBorder = ElementsClone
            };
            creatingBorders.RemoveBorder();

            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Resets every border and seam option. With isPickerSet true, the picker keeps its current
        /// choice. The unit preference is re-read for the margin limits. isFirstExecution is set to
        /// true so the next build captures ElementsClone again.
        /// </summary>
        public void ChangeToDefaultValues(bool isPickerSet = false)
        {
            _isDefaultSet = true;

            AddBorderMarginInMm = 5.0;
            ExcludeHolesSwitch = false;
            IsAddborderGroupedToggled = true;
            IsBorderAvailable = false;
            IsSeamAllowanceAvailable = false;
            if (!isPickerSet)
                SelectedPickerItem = PickerItemSource.FirstOrDefault();


            MaterialColor = Colors.White;
            IsRoundCornerSelected = true;
            var isMetric = MeasurementUnits == MeasurementUnitsEnum.Metric;
            MaximumValue = isMetric ? 20 : 25.4;
            MinimumValue = isMetric ? 10 : 6.35;
            AddSeamMarginInMm = isMetric ? 10.0 : 6.35;
            IsDrawPathSelected = false;
            isFirstExecution = true;
            _isDefaultSet = false;
        }

        /// <summary>
        /// Stores the measured size without the 1000 cap that UpdateSize applies.
        /// </summary>
        private void UpdateSizeClone(float selectionWidthInMm, float selectionHeightInMm)
        {
            ElementHeightClone = selectionHeightInMm;
            ElementWidthClone = selectionWidthInMm;
        }


        /// <summary>
        /// Ungroups first, then builds an outline with fixed settings: grouped, sharp corners, and
        /// the same colour hex used for the shape paths in SetData. The margin comes from
        /// AddSeamMarginInMm, and IsDrawPath follows the draw-path flag.
        /// </summary>
        public async void CreateSeamAllowance()
        {
            OnUnGroupElements();
            // Showing SpinnerView
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() => { IsInProgress = true; });
            });

            if (isFirstExecution)
            {
                ElementsClone = craftingDocument.Elements;
                isFirstExecution = false;
            }


            var creatingSeamAllowance = new CraftingBorderAlgorithm
            {
                AddBorderMarginInMm = AddSeamMarginInMm,
                IsAddBorderGroupedToggled = true,
                IsRoundCorner = false,
                MaterialColorAsHexString = "aa81ac",
                Document = craftingDocument,
                IsSeamAllowance = true,
                IsDrawPath = IsDrawPathSelected,
                ElementsCloneBorder = ElementsClone
            };
            var doupdate = creatingSeamAllowance.CreateBorderPreview(_ => { });
            if (!doupdate)
                SelectedSvgElementCounter++;

            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                await Task.Delay(300);
            // Unless draw path is selected, the result is welded, which replaces craftingDocument
            // before the size is measured.
            if (!IsDrawPathSelected) OnWeldSelectedPaths();

            // Removing SpinnerView
            IsInProgress = false;
            var totalBounds = craftingDocument.Elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
            UpdateSizeClone(totalBounds.Width, totalBounds.Height);
            SelectedSvgElementCounter++;
        }

        /// <summary>
        /// Builds a new document by welding the current one and swaps it in. OnUnGroupElements
        /// makes the same call with false instead of true and raises no redraw signal.
        /// </summary>
        private void OnWeldSelectedPaths()
        {
            var updatedCraftingDoc = CraftingDocumentNS.CraftingDocument.Create()
                .WeldSelectedPathsWithoutSelection(craftingDocument, true);
            this.craftingDocument = updatedCraftingDoc;
            SelectedSvgElementCounter++;
        }

        private void OnUnGroupElements()
        {
            var updatedCraftingDoc = CraftingDocumentNS.CraftingDocument.Create()
                .WeldSelectedPathsWithoutSelection(craftingDocument, false);
            this.craftingDocument = updatedCraftingDoc;
        }

        /// <summary>
        /// Posts the spinner to the main thread, then rebuilds the seam allowance so the draw-path
        /// flag takes effect.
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


        /// <summary>
        /// Sets the same unit-dependent margin and limits as ChangeToDefaultValues without touching
        /// any other option. Only the constructor calls it.
        /// </summary>
        private void SetDefaultValues()
        {
            var isMetric = MeasurementUnits == MeasurementUnitsEnum.Metric;
            MaximumValue = isMetric ? 20 : 25.4;
            MinimumValue = isMetric ? 10 : 6.35;
            AddSeamMarginInMm = isMetric ? 10.0 : 6.35;
        }

        /// <summary>
        /// Shows the spinner and removes the current outline before it is rebuilt at the new size.
        /// </summary>
        private void OnChangeDimension(bool isBorder)
        {
            IsInProgress = true;
            OnRemoveBorder();
            HandleDimensionChange(isBorder);
        }

        /// <summary>
        /// True rebuilds a border and false rebuilds a seam allowance. Both builders measure the
        /// new total size when they finish.
        /// </summary>
        private void HandleDimensionChange(bool isBorder)
        {
            if (isBorder)
            {
                CreateBorder();
            }
            else
            {
                CreateSeamAllowance();
            }
        }
    }
}
