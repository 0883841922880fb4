/*
 * Drives a popup that lists either sample designs or basic shapes, lets the user mark one, and
 * hands it back to the previous page under a result key. InitializeAsync reads a navigation
 * parameter to pick the item type and sets the header text and help IDs. It then enumerates
 * SetData, which fills SampleData with entries carrying placeholder images and yields one
 * unstarted thumbnail task per renderable item. Those tasks are started and awaited one at a time,
 * and each successful result replaces its entry's light and dark images. A toggled help mode
 * enables a command that opens a help dialog for an element's help ID.
 */
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using CraftingDocumentNS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Serialization;
using DesignAndShapeCategory = Cyvarix.Crafting.ViewModels.DesignAndShapeCategory;

namespace Cyvarix.Crafting.ViewModels
{
    public class DesignsAndShapesPopUpViewModel : ViewModelBase
    {
        private readonly INavigationService _navigation;
        private readonly IPreferences _preferences;
        private ICraftingSamplesOrShapesService _samplesOrShapesService;
        private readonly II18n _i18n;
        private ICollection<DesignAndShapeCategory> _sampleData = null;
        private Views.HelpView.ID _designAndShapeTitileID;
        private Views.HelpView.ID _designAndShapeCancelID;
        private Views.HelpView.ID _designAndShapeApplylID;
        private Views.HelpView.ID _designAndShapeListItemlID;
        private bool _IsInHelpMode = false;
        private string _isInsertShapeClicked;
        /// <summary>
        /// Keys under which OnApplyDesignAndShapes returns the chosen entry through GoBackAsync:
        /// DesignsResultKey for samples, ShapesResultKey for shapes.
        /// </summary>
        public static readonly string DesignsResultKey = "DesignsResultKey";
        public static readonly string ShapesResultKey = "ShapesResultKey";
        private string _sampleHeader;

        /// <summary>
        /// Each read of these command properties builds a new Command instance.
        /// </summary>
        public ICommand CloseDesignAndShapes => new Command(() => OnCloseDesignAndShapesClicked());

        public ICommand ApplyDesignAndShapes => new Command(() => OnApplyDesignAndShapes());

        /// <summary>
        /// Starts as an empty entry, so applying before any tap returns an entry with no name or
        /// images.
        /// </summary>
        public DesignAndShapeCategory SelectedDesign { get; set; } = new DesignAndShapeCategory();

        public DesignAndShapeCategory SelectedShape { get; set; } = new DesignAndShapeCategory();

        public ICollection<DesignAndShapeCategory> SampleData
        {
            get => _sampleData;
            set => SetProperty(ref _sampleData, value);
        }

        public Views.HelpView.ID DesignAndShapeTitileID
        {
            get => _designAndShapeTitileID;
            set => SetProperty(ref _designAndShapeTitileID, value);
        }

        public Views.HelpView.ID DesignAndShapeCancelID
        {
            get => _designAndShapeCancelID;
            set => SetProperty(ref _designAndShapeCancelID, value);
        }

        public Views.HelpView.ID DesignAndShapeApplylID
        {
            get => _designAndShapeApplylID;
            set => SetProperty(ref _designAndShapeApplylID, value);
        }

        public Views.HelpView.ID DesignAndShapeListItemlID
        {
            get => _designAndShapeListItemlID;
            set => SetProperty(ref _designAndShapeListItemlID, value);
        }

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
        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

        private void OnShapeSelection(DesignAndShapeCategory shapeOrDesign)
        {
            OnSelectedCornerChanged(shapeOrDesign);
        }

        public ICommand SelectShapeCommand => new Command<DesignAndShapeCategory>(s => OnShapeSelection(s));

        private void OnToggleHelpMode() => IsInHelpMode = !IsInHelpMode;

        public Color HelpButtonBackgroundColor =>
            IsInHelpMode ?
            AppColors.EmbroideryMenuButtonIconColor :
            AppColors.GetColor("PanelBackground");

        public Color HelpButtonIconColor =>
            IsInHelpMode ?
            AppColors.EmbroideryMenuButtonActiveIconColor :
            AppColors.PrimaryTextColor;


        /// <summary>
        /// Can execute only while IsInHelpMode is true; the parameter may be a HelpView.ID or a raw
        /// string ID.
        /// </summary>
        public ICommand HelpCommand => new Command<Object>(async (helpViewID) => await OnHelp(helpViewID),
                                                                            (helpViewID) => IsInHelpMode);
        private async Task OnHelp(Object helpViewID)
        {
            // An enum ID is turned into its name so both branches pass a string, and help mode is
            // switched off once the dialog call returns.
            if (ClickHandler.Instance.IsDoubleClick()) { return; }
            if (helpViewID is HelpView.ID hID)
            {
                String sid3 = hID.ToString();
                await OnNavigationForHelpView(sid3);
                IsInHelpMode = false;
            }
            else if (helpViewID is String sid3)
            {
                await OnNavigationForHelpView(sid3);
                IsInHelpMode = false;
            }
        }

        async Task OnNavigationForHelpView(string sid3)
        {
            // This sentinel string toggles help mode instead of opening a dialog; any other string
            // is passed to the help dialog under HelpButtonDialogViewModel.IdUrlKey.
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }
            else
                await _navigation.NavigateAsync(nameof(HelpButtonDialog), new Dictionary<string, object>
                {
                    { HelpButtonDialogViewModel.IdUrlKey, sid3 }
                });
        }
        public DesignsAndShapesPopUpViewModel(INavigationService navigation,
           IPreferences preferences,
           II18n i18n,
           IAnalytics analytics,
           ICraftingSamplesOrShapesService samplesOrShapesService)
           : base(analytics)
        {
            _navigation = navigation;
            _preferences = preferences;
            _i18n = i18n;
            _samplesOrShapesService = samplesOrShapesService;
        }

        public async Task InitializeAsync()
        {
            var p = _navigation.GetParameters();
            // The bool is stored as its string form, "True" or "False". If the parameter is
            // absent, the property keeps its prior value, and a null value selects samples.
            if (p.TryGetValue<bool>("InsertShapeClicked", out var insertShapeClicked))
            {
                IsInsertShapeClicked = insertShapeClicked.ToString();
            }

            var itemType = CraftingSampleOrShapeItem.EItemType.sample;
            if (IsInsertShapeClicked != null && IsInsertShapeClicked.Equals("True"))
            {
                itemType = CraftingSampleOrShapeItem.EItemType.shape;
            }
            // Header text falls back to the given English string. The list-item help ID set here
            // is the empty-list one, which SetData overwrites with the list-items ID as soon as an
            // item is enumerated.
            if (itemType == CraftingSampleOrShapeItem.EItemType.sample)
            {
                SampleHeader = _i18n.GetString2(LanguageKeys.crafting_sample_design_header, "Sample Designs");
                DesignAndShapeTitileID = Views.HelpView.ID.helpid_crafting_machine_sample_design_popup_header;
                DesignAndShapeCancelID = Views.HelpView.ID.helpid_crafting_machine_sample_design_popup_cancel_button;
                DesignAndShapeApplylID = Views.HelpView.ID.helpid_crafting_machine_sample_design_popup_apply_button;
                DesignAndShapeListItemlID = Views.HelpView.ID.helpid_crafting_machine_sample_design_list_empty;
            }
            else
            {
                SampleHeader = _i18n.GetString2(LanguageKeys.crafting_basic_shapes_header, "Basic Shapes");
                DesignAndShapeTitileID = Views.HelpView.ID.helpid_crafting_machine_basic_shape_popup_header;
                DesignAndShapeCancelID = Views.HelpView.ID.helpid_crafting_machine_basic_shape_popup_cancel_button;
                DesignAndShapeApplylID = Views.HelpView.ID.helpid_crafting_machine_basic_shape_popup_apply_button;
                DesignAndShapeListItemlID = Views.HelpView.ID.helpid_crafting_machine_basic_shape_list_empty;
            }


            // ToArray runs the whole SetData iterator now, so SampleData holds every entry, with
            // placeholders, before any thumbnail task is started.
            var tasks = SetData(itemType).ToArray();
            var task = async () =>
            {
                // The tasks are created unstarted, so Start must be called before awaiting; they
                // run one after another, not in parallel.
                foreach (var t in tasks)
                {
                    t.Start();
                    var r = await t;

                    // Matches only a non-null result with a non-null entry; a failed render gives
                    // null, and that entry keeps its placeholder images.
                    if (r is ({ } item, var img1, var img2))
                    {
                        item.ImageSourceLight = img1;
                        item.ImageSourceDark = img2;
                    }
                }
            };
            // The loop is started on the main thread, either directly or through
            // InvokeOnMainThreadAsync, since its image setters raise change notices for bound
            // views.
            if (MainThread.IsMainThread)
            {
                await task();
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await task();
                });
            }
        }
        /// <summary>
        /// Iterator: none of its body, including setting ItemType and replacing SampleData, runs
        /// until the result is enumerated. It yields only the tasks actually created, while every
        /// item still becomes an entry.
        /// </summary>
        public IEnumerable<Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>> SetData(CraftingSampleOrShapeItem.EItemType itemType)
        {
            ItemType = itemType;
            var items = _samplesOrShapesService.EnumerateItems().Where(x => x.ItemType == ItemType);
            // Decoded once per call; each stream factory below copies it with ToArray, so every
            // stream reads its own buffer.
            byte[] nullPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVQIW2NgAAIAAAUAAR4f7BQAAAAASUVORK5CYII=");

            var count = 1;
            var isUIInDarkMode = false;
            // The theme is read once here and copied into every entry, so entries do not follow
            // later theme changes.
            isUIInDarkMode = Application.Current.RequestedTheme == AppTheme.Dark;
            SampleData = new ObservableCollection<DesignAndShapeCategory>();
            foreach (var item in items)
            {
                var itemData = new DesignAndShapeCategory()
                {
                    PreviewImage = item.ItemFilePath,
                    ItemName = item.Name,
                    SamplesPathData = item.SamplesPathData,
                    ImageSourceLight = ImageSource.FromStream(() => new MemoryStream(nullPng.ToArray())),
                    ImageSourceDark = ImageSource.FromStream(() => new MemoryStream(nullPng.ToArray())),
                    ItemSelected = false,
                    IsUIInDarkMode = isUIInDarkMode
                };
                if (itemType == CraftingSampleOrShapeItem.EItemType.sample)
                {
                    // Replaces the empty-list help ID, since at least one item exists.
                    DesignAndShapeListItemlID = Views.HelpView.ID.helpid_crafting_machine_sample_design_list_items;
                    TryMakeSampleDesignThumbnailTask(item, itemData, _samplesOrShapesService, out var task);
                    if (task != null)
                    {
                        yield return task;
                    }
                }
                else
                {
                    DesignAndShapeListItemlID = Views.HelpView.ID.helpid_crafting_machine_basic_shape_list_items;
                    // Shapes are labelled by position, "1", "2", and so on, which also changes
                    // each entry's AutomationId; the service's name is dropped.
                    itemData.ItemName = (count++).ToString();

                    // Each shape item needs at least one path string, and only the first is drawn.
                    // Two separate elements are built from the same data with RGB (170, 129, 172),
                    // one for each thumbnail in TryMakeShapeThumbnailTask.
                    var pathElement1 = CraftingDocumentNS.ElementFactory.CreateCutPathWithSvgPathData(item.SamplesPathData[0], new CraftingDocumentNS.CraftingDocumentRGB() { r = 170, g = 129, b = 172 });
                    var pathElement2 = CraftingDocumentNS.ElementFactory.CreateCutPathWithSvgPathData(item.SamplesPathData[0], new CraftingDocumentNS.CraftingDocumentRGB() { r = 170, g = 129, b = 172 });

                    TryMakeShapeThumbnailTask(itemData, pathElement1, pathElement2, out var task);
                    if (task != null)
                    {
                        yield return task;
                    }
                }
                // Runs when the iterator resumes after a yield, so an entry is added after its
                // task has been handed out; entries without a task are added too.
                SampleData.Add(itemData);
            }
        }
        static internal void TryMakeShapeThumbnailTask(DesignAndShapeCategory itemData, ICraftingDocumentElement pathElement1, ICraftingDocumentElement pathElement2, out Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>? task)
        {
            // If either element is not drawable, no task is made and the entry keeps its
            // placeholders.
            if (pathElement1 is not ICraftingElementDrawable drawable1 ||
                pathElement2 is not ICraftingElementDrawable drawable2)
            {
                task = null; return;
            }

            task = new Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>(() =>
            {
                // Each element is rendered into its own 64 by 64 PNG; the first becomes the light
                // image and the second the dark one.
                var pngEtc1 = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements([(pathElement1, drawable1)], (64, 64), null, CcmThumbnailHelper.MakePngFastEncoder());
                var pngEtc2 = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements([(pathElement2, drawable2)], (64, 64), null, CcmThumbnailHelper.MakePngFastEncoder());

                // Both renders must succeed; if either gives no bytes, the whole result is null.
                if (pngEtc1.imageBytesPng is not null &&
                    pngEtc2.imageBytesPng is not null)
                {
                    return (itemData,
                            ImageSource.FromStream(() => new MemoryStream(pngEtc1.imageBytesPng)),
                            ImageSource.FromStream(() => new MemoryStream(pngEtc2.imageBytesPng)));
                }
                else
                {
                    return null;
                }
            });
        }
        static internal void TryMakeSampleDesignThumbnailTask(CraftingSampleOrShapeItem item, DesignAndShapeCategory itemData, ICraftingSamplesOrShapesService service, out Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>? task)
        {
            if (item.ItemFilePath is not {} filePath)
            {
                task = null; return;
            }
            var rootPath = service.FolderPath;
            filePath = item.ItemFilePath;
            task = new Task<(DesignAndShapeCategory, ImageSource, ImageSource)?>(() =>
            {
                // ItemFilePath is used as a manifest resource name in the executing assembly, and
                // a missing resource makes the task return null. The stream is disposed when the
                // task body ends, after the document has been read.
                using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filePath);
                if (stream is null)
                {
                    return null;
                }

                var document = CraftingDocument.Create();
                document.OpenCCM(stream);

                // Only drawable elements are kept, each paired with its drawable view, and all are
                // rendered together into one 64 by 64 thumbnail.
                var drawablesOnly = document.RootElement.Enumerate().Where(x => x is ICraftingElementDrawable).Select(x => (x, x as ICraftingElementDrawable)).ToArray();

                var pngEtc = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(drawablesOnly, (64, 64), null, CcmThumbnailHelper.MakePngFastEncoder());

                if (pngEtc.imageBytesPng is not null)
                {
                    // The same bytes back both variants, so a sample looks alike in either state;
                    // each ImageSource opens its own MemoryStream over them.
                    return (itemData,
                            ImageSource.FromStream(() => new MemoryStream(pngEtc.imageBytesPng)),
                            ImageSource.FromStream(() => new MemoryStream(pngEtc.imageBytesPng)));
                }
                else
                {
                    return null;
                }
            });
        }
        /// <summary>
        /// Marks exactly the tapped entry as selected and clears the rest by reference comparison;
        /// each change raises ImageSource, so the icons swap. Null is ignored, SampleData must
        /// already be filled, and SelectedDesign is set for shapes as well as samples.
        /// </summary>
        public void OnSelectedCornerChanged(DesignAndShapeCategory selectedDesignAndShape)
        {
            if (selectedDesignAndShape == null)
                return;
            foreach (var design in SampleData)
            {
                design.ItemSelected = design == selectedDesignAndShape ? true : false;
            }
            SelectedDesign = selectedDesignAndShape;
        }
        private void OnCloseDesignAndShapesClicked()
        {
            // Navigates back with no result dictionary; the returned task is not awaited.
            _navigation.GoBackAsync();
        }
        private void OnApplyDesignAndShapes()
        {
            if (ClickHandler.Instance.IsDoubleClick()) { return; }
            // Uses the ItemType set by SetData; the result key differs by type, while the value is
            // SelectedDesign in both cases.
            if (ItemType == CraftingSampleOrShapeItem.EItemType.sample)
            {
                _navigation.GoBackAsync(new Dictionary<string, object>
                {
                    { DesignsResultKey, SelectedDesign },
                });
            }
            else if (ItemType == CraftingSampleOrShapeItem.EItemType.shape)
            {
                _navigation.GoBackAsync(new Dictionary<string, object>
                {
                    { ShapesResultKey, SelectedDesign },
                });
            }
        }
        public CraftingSampleOrShapeItem.EItemType ItemType { get; set; }
        public string IsInsertShapeClicked
        {
            get => _isInsertShapeClicked;
            set
            {
                SetProperty(ref _isInsertShapeClicked, value);
            }
        }
        public string SampleHeader
        {
            get => _sampleHeader;
            set
            {
                SetProperty(ref _sampleHeader, value);
            }
        }
    }
}
