/*
 * Runs a screen that photographs a cutting mat and turns the photo into a guide image for a
 * crafting document. Navigation parameters supply a requester id and a mat key, and the mat key
 * picks an entry in CraftingMatItems whose millimetre sizes drive the resize. ProcessCapturedImage
 * stores the camera bytes and writes a cached preview file. OnProcessMat then reads those bytes,
 * applies the EXIF orientation, scales the image, wraps it in a document and either uploads it for
 * the requester or opens it in the canvas. OnNavigatedTo and ProcessCapturedImage therefore have
 * to run before OnProcessMat, because it reads matKey and MatImageBytes.
 */
using Cyvarix.Crafting.Views.CaptureMat;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Views.PrepareProject;
using CraftingDocumentNS;
using MetadataExtractor;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
namespace Cyvarix.Crafting.ViewModels
{
    public class CaptureMatViewModel : ViewModelBase,INavigationParameterReceiver
    {
        INavigationService navigationService;
        public ICommand ClosePage => new Command(() => OnCloseCaptureMat());
        public ICommand ChangeMat => new Command(() => OnChangeMat());
        public ICommand RetakeMat => new Command(() => OnRetakeMat());
        public ICommand ProcessMat => new Command(() => OnProcessMat());
        /// <summary>
        /// Key of the selected mat, written by OnNavigatedTo. It is matched against
        /// CraftingMatItems keys to find the mat's sizes, passed back when the mat is changed, and
        /// checked for the landscape key in ResizeImage.
        /// </summary>
        public string matKey;
        /// <summary>
        /// Set from the "KEY_CAPTURE" navigation parameter. When it is non-empty, OnProcessMat
        /// uploads the result instead of opening it locally.
        /// </summary>
        string _requesterId;
        readonly Microsoft.Maui.Storage.IPreferences _preferences;
        readonly II18n _i18n;
        readonly ILibSodium _libSodium;
        readonly IMsnCryptKeys _msnCryptKeys;
        readonly IPageDialogService _dialog;
        readonly ICraftingLastUsedColors _lastUsedColors;

        readonly ICraftingDesignPlacementAPI _craftingDesignPlacementAPI;
        private Microsoft.Maui.Storage.ISecureStorage _secureStorage;
        private DataStorageService _dataStorageService;

        #region Properties
        private bool _isInProgress;
        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                SetProperty(ref _isInProgress, value);
            }
        }
        /// <summary>
        /// The setter stores nothing and only raises the change notification, so OnNavigatedTo
        /// writes matKey first and then assigns MatKey to refresh bindings.
        /// </summary>
        public string MatKey
        {
            get
            {
                return matKey;
            }
            set
            {
                OnPropertyChanged("MatKey");
            }
        }
        private bool _isInDarkMode;
        public bool IsInDarkMode
        {
            get => _isInDarkMode;
            set
            {
                SetProperty(ref _isInDarkMode, value);
                base.OnPropertyChanged("IsInDarkMode");
            }
        }


        private bool _IsInHelpMode = false;
        public bool IsInHelpMode
        {
            get => _IsInHelpMode;
            set
            {
                // The two help button colours are derived from this flag, so their notifications
                // are raised here too.
                SetProperty(ref _IsInHelpMode, value);

                RaisePropertyChanged(nameof(HelpButtonBackgroundColor));
                RaisePropertyChanged(nameof(HelpButtonIconColor));
            }
        }
        /// <summary>
        /// CanExecute returns IsInHelpMode, so help targets react only while help mode is on.
        /// </summary>
        public ICommand HelpCommand => new Command<object>(async (helpViewID) => await OnHelp(helpViewID), (_) => IsInHelpMode);

        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());
        void OnToggleHelpMode() => IsInHelpMode = !IsInHelpMode;

        /// <summary>
        /// The two palette entries swap between background and icon as help mode flips, so the
        /// button looks inverted while help mode is on.
        /// </summary>
        public Color HelpButtonBackgroundColor => IsInHelpMode
            ? AppColors.GetColor("LightOnPrimaryTextColor")
            : AppColors.GetColor("LightEmbroideryMenuButtonIconColor");

        public Color HelpButtonIconColor => IsInHelpMode
           ? AppColors.GetColor("LightEmbroideryMenuButtonIconColor")
           :AppColors.GetColor("LightOnPrimaryTextColor");
        
        
        /// <summary>
        /// Filled with four mats in the constructor. Their keys are what matKey is compared
        /// against.
        /// </summary>
        public ICollection<CraftingProjectMatItem> CraftingMatItems { get; set; }
        private bool _isCameraVisible = true;
        public bool IsCameraVisible
        {
            get => _isCameraVisible;
            set => SetProperty(ref _isCameraVisible, value);
        }

        private bool _isPreviewVisible;
        public bool IsPreviewVisible
        {
            get => _isPreviewVisible;
            set
            {
                SetProperty(ref _isPreviewVisible, value);
                OnPropertyChanged(nameof(IsPreviewVisible));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this class's own PropertyChanged event, which MatKey and IsPreviewVisible notify
        /// through.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        string _craftingProjectMatIcon;
        public string CraftingProjectMatIcon
        {
            get { return _craftingProjectMatIcon; }
            set
            {
                SetProperty(ref _craftingProjectMatIcon, value);
            }
        }

        private Stream _imageStream;
        public Stream ImageStream
        {
            get => _imageStream;
            set => SetProperty(ref _imageStream, value);
        }

        private byte[] _matImageBytes;
        /// <summary>
        /// Raw bytes of the last capture, set by ProcessCapturedImage and read by OnProcessMat.
        /// OnProcessMat throws and logs if they were never set.
        /// </summary>
        public byte[] MatImageBytes
        {
            get => _matImageBytes;
            set => SetProperty(ref _matImageBytes, value);
        }

        private ImageSource _imagePreview;
        public ImageSource ImagePreview
        {
            get => _imagePreview;
            set => SetProperty(ref _imagePreview, value);
        }
        /// <summary>
        /// Built once in the constructor and handed to OpenCCMInCanvas when the result is opened
        /// locally.
        /// </summary>
        private CraftingEncryptionHelper EncryptionHelper { get; set; }


        #endregion

        const string CraftingUnitsKey = "unit_Crafting";
        /// <summary>
        /// Reads the "unit_Crafting" preference with "mm" as the default. Any stored value other
        /// than "mm" counts as Imperial.
        /// </summary>
        public MeasurementUnitsEnum MeasurementUnits
        {
            get
            {
                var preference = _preferences.Get(CraftingUnitsKey, "mm", default(string));
                return preference == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
            }
        }

        #region Constructor
        public CaptureMatViewModel(INavigationService navigation, Microsoft.Maui.Storage.IPreferences preferences,
   II18n i18n, ICraftingLastUsedColors lastUsedColors, IPageDialogService dialog,
            ILibSodium libSodium, IMsnCryptKeys msnCryptKeys, ICraftingDesignPlacementAPI craftingDesignPlacementAPI, Microsoft.Maui.Storage.ISecureStorage secureStorage, DataStorageService dataStorageService, IAnalytics analytics) : base(analytics)
        {

            // Any exception during setup is only written to the console and construction still
            // completes, so the fields after the failing step stay unset.
            try
            {
                navigationService = navigation;
                _preferences = preferences;
                _i18n = i18n;
                _lastUsedColors = lastUsedColors;
                _dialog = dialog;
                _libSodium = libSodium;
                _msnCryptKeys = msnCryptKeys;
                _craftingDesignPlacementAPI = craftingDesignPlacementAPI;
                _secureStorage = secureStorage;
                _dataStorageService = dataStorageService;

                EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
                // Checked once at construction. Imperial users get an empty size caption, and the
                // captions do not follow later changes to the preference.
                var isMetric = (MeasurementUnits == MeasurementUnitsEnum.Metric);
                // Sizes are in millimetres at 25.4 mm per inch, so 12 inches gives 304.8 and 24
                // inches gives 609.6. The metric captions show these rounded, for example 305 x
                // 610mm.
                CraftingMatItems = new List<CraftingProjectMatItem>()
                {
        new(
            "24-inch-by-12-inch-landscape", 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls,
            "Mat_24x12_Ls",
            _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape", null),
            isMetric ? "(305 x 610mm)" : ""
        ),
        new(
            "24-inch-by-12-inch-portrait", 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt,
            "Mat_24x12_Pt",
            _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait", null),
            isMetric ? "(610 x 305mm)" : ""
        ),
        new(
            "12-inch-by-12-inch", 304.8f, 304.8f, FontIcons.Label_mat_12x12,
            "Mat_12x12",
            _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"", null),
            isMetric ? "(305 x 305mm)" : ""
        ),
        new(
            "24-inch-by-24", 609.6f, 609.6f, FontIcons.Label_mat_24x24,
            "Mat_24x24",
            _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"", null),
            isMetric ? "(610 x 610mm)" : ""
        )


                };
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in CaptureMatViewModel " + e.Message);
            }

        }

        /// <summary>
        /// Starts the API initialisation and returns without awaiting it.
        /// </summary>
        public void InitializeApi()
        {
            _craftingDesignPlacementAPI.InitializeAsync();
        }
        /// <summary>
        /// Accepts either a HelpView.ID value, turned into its name, or a plain string id. Any
        /// other argument type is ignored. In both cases help mode is switched off afterwards.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            if (helpViewID is Views.HelpView.ID id)
            {
                var sid = id.ToString();
                await HelpHelper(sid);
                IsInHelpMode = false;
            }
            else if (helpViewID is string sid)
            {
                await HelpHelper(sid);
                IsInHelpMode = false;
            }

        }
        #endregion

        #region Methods
        /// <summary>
        /// Takes the requester id and the mat key from the parameters. An unknown mat key keeps the
        /// previous icon but is still stored and announced through MatKey.
        /// </summary>
        async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {
            if (parameters.ContainsKey("KEY_CAPTURE"))
            {
                _requesterId = (string)parameters["KEY_CAPTURE"];
            }
            if (parameters.ContainsKey(PrepareCaptureViewModel.ForCapturingKey))
            {
                matKey = (string)(parameters[PrepareCaptureViewModel.ForCapturingKey]);
                if (!string.IsNullOrEmpty(matKey) && CraftingMatItems.Count > 0)
                {
                    // Gives null when no mat has this key, which leaves the current icon in place.
                    var matIcon = CraftingMatItems.FirstOrDefault(m => m.CraftingMat.Key == matKey)?.CraftingMat.MatIcon;
                    if (matIcon != null)
                    {
                        CraftingProjectMatIcon = matIcon;
                    }
                    MatKey = matKey;
                }
              
                return;
            }


        }
        private void OnCloseCaptureMat()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;
            navigationService.GoBackAsync();
        }
        /// <summary>
        /// Opens the mat selection popup with the current key preselected.
        /// </summary>
        private async void OnChangeMat()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            await navigationService.NavigateAsync(nameof(PrepareCapturePopup), new Dictionary<string, object> { { PrepareCaptureViewModel.ForFillMatSelection, matKey } });
        }
        /// <summary>
        /// Returns to the camera by hiding the preview.
        /// </summary>
        private void OnRetakeMat()
        {
            UpdatePreviewVisibility(false);
        }
        /// <summary>
        /// The body is wrapped in try/catch because an async void method has no caller to receive
        /// exceptions. Any failure, including an unknown matKey, is logged and the progress flag is
        /// cleared.
        /// </summary>
        private async void OnProcessMat()
        {

            Console.WriteLine("Done");
            try
            {

                // The busy flag is set through the main thread because the awaits below may resume
                // elsewhere.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = true;
                });

                if (!string.IsNullOrEmpty(_requesterId))
                {
                    var craftingProjectMatItem = CraftingMatItems.FirstOrDefault(x => x.CraftingMat.Key == matKey);
                    // The mat's two millimetre values are used directly as the output pixel size.
                    // The stream is disposed when this block ends.
                    using var resizedStream = ResizeImage(new MemoryStream(MatImageBytes), craftingProjectMatItem.CraftingMat.WidthInMm, craftingProjectMatItem.CraftingMat.HeightInMm);
                    try
                    {
                        var saveCCMString = GenerateCCMFile(resizedStream, craftingProjectMatItem.CraftingMat.WidthInMm, craftingProjectMatItem.CraftingMat.HeightInMm);
                        // The document text is encoded as UTF-8 and then Base64 before it is
                        // uploaded.
                        var matImageAsBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(saveCCMString));
                        string uuid;
                        // Apple platforms keep the device id in DataStorageService and other
                        // platforms keep it in secure storage. Both helpers create and store a new
                        // id on first use.
                        if (DeviceInfo.Current.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS))
                        {
                            uuid = await GetMeUuid1(_dataStorageService);
                        }
                        else
                        {
                            uuid = await GetMeUuid(_secureStorage);
                        }
                        if (!string.IsNullOrEmpty(uuid))
                        {
                            var apiResponse = await _craftingDesignPlacementAPI.UploadCapturedImage(_requesterId, uuid, matImageAsBase64);
                            // The page closes only when the upload returns a response. Otherwise
                            // it stays open with the capture intact.
                            if (apiResponse != null)
                            {
                                await navigationService.GoBackAsync();
                            }
                        }
                        else
                        {
                            Console.WriteLine("Uuid missing: unable to complete device request for capture");
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    // Without a requester, only non-phone devices open the result in the canvas.
                    // On a phone this path just clears the progress flag.
                    if (DeviceInfo.Current.Idiom != DeviceIdiom.Phone)

                    {
                        var craftingProjectMatItem = CraftingMatItems.FirstOrDefault(x => x.CraftingMat.Key == matKey);
                        using var resizedStream = ResizeImage(new MemoryStream(MatImageBytes), craftingProjectMatItem.CraftingMat.WidthInMm, craftingProjectMatItem.CraftingMat.HeightInMm);
                        try
                        {
                            var saveCCMString = GenerateCCMFile(resizedStream, craftingProjectMatItem.CraftingMat.WidthInMm, craftingProjectMatItem.CraftingMat.HeightInMm);
                            var openFileService = new OpenFileService(navigationService, _dialog, _lastUsedColors, _i18n);
                            // The document is opened under the name "mat_" plus the mat key, with
                            // the same millimetre size as the guide image.
                            await openFileService.OpenCCMInCanvas(StringToStream(saveCCMString), $"mat_{matKey}", EncryptionHelper, craftingProjectMatItem.CraftingMat.WidthInMm, craftingProjectMatItem.CraftingMat.HeightInMm);
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
              
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = false;
                });

            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = false;
                });
                Console.WriteLine("Exception OnProcessMat : " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the EXIF orientation (1 when absent), decodes the image, rotates it and draws it
        /// onto a white bitmap of width by height pixels. It returns the PNG in a rewound
        /// MemoryStream that the caller owns. For example, 304.8 by 609.6 rounds to a 305 by 610
        /// pixel output.
        /// </summary>
        public MemoryStream ResizeImage(Stream inputStream, float width, float height)
        {
            // Rewound here and again before decoding, because reading the metadata consumes the
            // stream.
            inputStream.Position = 0;
            var directories = ImageMetadataReader.ReadMetadata(inputStream);
            var exifDir = directories.OfType<MetadataExtractor.Formats.Exif.ExifIfd0Directory>().FirstOrDefault();

            var orientation = 1;
            if (exifDir != null && exifDir.TryGetInt32(MetadataExtractor.Formats.Exif.ExifDirectoryBase.TagOrientation, out int orientationValue))
            {
                orientation = orientationValue;
            }

            inputStream.Position = 0;
            using var original = SKBitmap.Decode(inputStream);

            // The first call passes an empty key, so only the EXIF rotation runs. For the
            // landscape mat, the second call uses orientation 1, which skips the switch, so only
            // the extra quarter turn is applied.
            using var rotateBitmap= ApplyOrientation(original, orientation,"");
            using  var rotated = matKey!=null && matKey.Contains("24-inch-by-12-inch-landscape") ? ApplyOrientation(rotateBitmap, 1, this.matKey) : rotateBitmap;

            // Calculate aspect ratio of original image
            float aspectRatio = (float)rotated.Width / (float)rotated.Height;

            // If parameter is 0, calculate based on other parameter
            if (width == 0)
            {
                // Example: with height 300 and a 4000 by 3000 image, the ratio is 1.333 and width
                // becomes 400.
                width = height * aspectRatio;
            }

            if (height == 0)
            {
                height = width / aspectRatio;
            }

            using var resized = new SKBitmap((int)Math.Round(width), (int)Math.Round(height), false);
            using var canvas = new SKCanvas(resized);

            canvas.Clear(SKColors.White);

            // Drawing into the full rectangle stretches the whole image to the target size, so the
            // source aspect ratio is lost when both sizes are given.
            var destRect = new SKRect(0, 0, resized.Width, resized.Height);

            canvas.DrawBitmap(rotated, destRect);

            var outputStream = new MemoryStream();
            using var image = SKImage.FromBitmap(resized);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            data.SaveTo(outputStream);
            outputStream.Position = 0;

            return outputStream;

        }

        /// <summary>
        /// Handles EXIF orientations 6, 3 and 8 by drawing onto a new bitmap. Any other value
        /// returns the input bitmap itself. Each translate moves the rotated drawing back into the
        /// visible area; for 90 degrees, a 4000 by 3000 image becomes 3000 by 4000, shifted right
        /// by 3000.
        /// </summary>
        private static SKBitmap ApplyOrientation(SKBitmap bitmap, int orientation, string matKey_to_rotate_for_landscape)
        {
            SKBitmap rotatedBitmap = bitmap;
            switch (orientation)
            {
                case 6: // Rotate 90 degrees
                    rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width, false);
                    using (var canvas = new SKCanvas(rotatedBitmap))
                    {
                        canvas.Translate(rotatedBitmap.Width, 0);
                        canvas.RotateDegrees(90);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    break;
                case 3: // Rotate 180 degrees
                    rotatedBitmap = new SKBitmap(bitmap.Width, bitmap.Height, false);
                    using (var canvas = new SKCanvas(rotatedBitmap))
                    {
                        canvas.Translate(rotatedBitmap.Width, rotatedBitmap.Height);
                        canvas.RotateDegrees(180);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    break;
                case 8: // Rotate 270 degrees
                    rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width, false);
                    using (var canvas = new SKCanvas(rotatedBitmap))
                    {
                        canvas.Translate(0, rotatedBitmap.Height);
                        canvas.RotateDegrees(270);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    break;
            }

            // For the landscape mat the result is turned a further quarter counter-clockwise. The
            // intermediate bitmap is disposed here, and it may be the caller's own input when no
            // EXIF rotation was applied.
            if (!string.IsNullOrEmpty(matKey_to_rotate_for_landscape) && matKey_to_rotate_for_landscape.Contains("24-inch-by-12-inch-landscape"))
            {
                var newBitmap = new SKBitmap(rotatedBitmap.Height, rotatedBitmap.Width, false);
                using (var canvas = new SKCanvas(newBitmap))
                {
                    canvas.Translate(0, rotatedBitmap.Width);
                    canvas.RotateDegrees(-90); // Counter-clockwise
                    canvas.DrawBitmap(rotatedBitmap, 0, 0);
                }
                rotatedBitmap.Dispose();
                rotatedBitmap = newBitmap;
            }

            return rotatedBitmap;
        }
        Stream StringToStream(string base64String)
        {
            // Despite the parameter name, this only wraps the UTF-8 bytes of the text in a new
            // stream.
            byte[] bytes = Encoding.UTF8.GetBytes(base64String);
            return new MemoryStream(bytes);
        }
        /// <summary>
        /// Returns an empty string for a null stream. Otherwise it builds a document holding the
        /// image at the given millimetre size and returns the saved text. The first element must be
        /// selected before SetSelectedImageElementsType, because that call changes only selected
        /// image elements into guides.
        /// </summary>
        public string GenerateCCMFile(Stream stream, float widthInMm, float heightInMm)
        {
            if (stream == null)
                return string.Empty;
            var document = CraftingDocumentNS.CraftingDocument.Create();

            document.InsertPngOrJpgForCaptureMatGuide(stream, "name", widthInMm, heightInMm);
            document.Elements.First().IsSelected = true;
            document.SetSelectedImageElementsType(CraftingDocumentNS.CraftingUsage.guide);
            return document.SaveCCM(false);

        }

        /// <summary>
        /// Copies the capture into MatImageBytes, writes it to a timestamped cache file for the
        /// preview and deletes every other captured_*.jpg, so only the latest capture stays on
        /// disk. Failures are only logged, and MatImageBytes may already be set when a later step
        /// fails.
        /// </summary>
        public async Task ProcessCapturedImage( Stream stream)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    
                    await stream.CopyToAsync(ms).ConfigureAwait(false);
                    MatImageBytes = ms.ToArray();

                    string fileName = $"captured_{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}.jpg";

                    string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

                    await File.WriteAllBytesAsync(filePath, MatImageBytes).ConfigureAwait(false);
                    ImagePreview = ImageSource.FromFile(filePath);

                    var oldFiles = System.IO.Directory.GetFiles(FileSystem.CacheDirectory, "captured_*.jpg");
                    foreach (var oldFile in oldFiles)
                    {
                        if (oldFile != filePath)
                            File.Delete(oldFile);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to process captured image: " + e.Message);

            }
        }


        

        private const string QuasaBexMessageReceiverUuidKey = "QuasaBexMessageReceiverUuid";
        private string QuasaBexMessageReceiverUuid => null;


        /// <summary>
        /// Returns the stored id if there is one. Otherwise it creates and saves a new GUID, so
        /// later calls get the same id.
        /// </summary>
        async Task<string> GetMeUuid(ISecureStorage storage)
        {
            var uuid = await storage.GetAsync(QuasaBexMessageReceiverUuidKey);
            if (!string.IsNullOrEmpty(uuid))
                return uuid;
            uuid = Guid.NewGuid().ToString();
            await storage.SetAsync(QuasaBexMessageReceiverUuidKey, uuid);
            return uuid;
        }

        /// <summary>
        /// Same as GetMeUuid but with the synchronous DataStorageService, returning a completed
        /// task.
        /// </summary>
        private Task<string> GetMeUuid1(DataStorageService storage)
        {
            var uuid = storage.GetData(QuasaBexMessageReceiverUuidKey);
            if (!string.IsNullOrEmpty(uuid))
                return Task.FromResult(uuid);
            uuid = Guid.NewGuid().ToString();
            storage.SetData(QuasaBexMessageReceiverUuidKey, uuid);
            return Task.FromResult(uuid);
        }


        /// <summary>
        /// Camera and preview are always shown opposite each other.
        /// </summary>
        public void UpdatePreviewVisibility(bool value)
        {
            IsCameraVisible = !value;
            IsPreviewVisible = value;
        }

        /// <summary>
        /// The sentinel id toggles help mode instead of opening a popup. When it comes through
        /// OnHelp, the following IsInHelpMode = false still leaves help mode off. Other ids open
        /// the help popup with a preferences instance taken from the app's services, and any
        /// failure there is swallowed.
        /// </summary>
        private async Task HelpHelper(string sid3)
        {
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }
            try
            {
                var preferences = Application.Current.Handler.MauiContext.Services.GetService<Microsoft.Maui.Storage.IPreferences>();
                await HelpButtonPopupViewModel.GenerateVM(preferences).GeneratePopup(new Dictionary<string, object> { { HelpButtonDialogViewModel.IdUrlKey, sid3 } });
            }
            catch
            {
            }
        }
        #endregion
    }
}
