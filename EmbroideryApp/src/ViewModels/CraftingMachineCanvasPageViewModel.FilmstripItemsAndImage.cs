/*
 * Turns the crafting document into a flat filmstrip list and drives the image side panel and image
 * commands. CalculateFilmstripItemsForPopulate lays out start, group header, element and end
 * items, then sets each item's group range, selection, protection and visibility flags. The image
 * panel is refreshed from the current selection by InitImageElementProperties, which sets the
 * button flags and then reads name, usage type and guide opacity back from the document. Each edit
 * clones the elements before mutating, undoes on failure, records the undo step on success and
 * then calls Update_PopulateFilmstrip_SaveCCM. Raster conversions and background removal go
 * through the InsertImageWizardPage, and its results come back into EditImage or InsertImage.
 */
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using EmbroideryApp.Models;
using EmbroideryApp.Views;
using EmbroideryApp.Services;
using static EmbroideryApp.Services.PreferencesExtensions;
using quasaBex.App.Shared.Services;
using static EmbroideryApp.Extensions.PageDialogServiceExtension;

namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        /// <summary>
        /// Appends to the caller's list a start item, one element item per document element with a
        /// header item placed before each group, and an end item; the start and end items both
        /// carry RootElement. Index grows for every element, but sequenceNumber is stored before it
        /// is incremented and grows only after non-group elements. For elements A, group G, B in
        /// that order: A gets index 1 and sequence 1, G gets index 2 and sequence 2, and B gets
        /// index 3 and sequence 2, so a group shares its number with the element after it.
        /// </summary>
        public static void CalculateFilmstripItemsForPopulate(List<FilmStripCraftingItem> filmstripCollection, out FilmStripCraftingStartItem emptyStartItem, ICraftingDocument CraftingDocument)
        {
            IEnumerable<ICraftingDocumentElement> selectedObjects = CraftingDocument.SelectedObjectsAndGroups;
            int index = 1;
            int sequenceNumber = 1;
            emptyStartItem = new FilmStripCraftingStartItem { CraftingElement = CraftingDocument.RootElement }; /* Start Item */
            filmstripCollection.Add(emptyStartItem);

            foreach (var element in CraftingDocument.Elements)
            {
                var filmStripCraftingElemen = new FilmStripCraftingElement { CraftingElement = element, Index = index, SequenceNumber = sequenceNumber, GroupLastSequence = sequenceNumber, ElementType = element.ElementType() };

                if (element.IsGroupType())
                {
                    filmstripCollection.Add(new FilmStripCraftingHeader { CraftingElement = element }); /* Group Item */
                }
                else
                {
                    sequenceNumber++;
                }

                filmstripCollection.Add(filmStripCraftingElemen);
                index++;
            }

            var emptyEndItem = new FilmStripCraftingEndItem { CraftingElement = CraftingDocument.RootElement };
            filmstripCollection.Add(emptyEndItem); /* End Item */

            // This query is lazy, so it re-reads filmstripCollection each time it is enumerated,
            // including inside the loop below.
            IEnumerable<FilmStripCraftingElement> filmStripCraftingElements = filmstripCollection.Where(x => x is FilmStripCraftingElement).Select(x => (x as FilmStripCraftingElement));
            // Each group item takes the GroupLastSequence of the item for its last child. Going in
            // reverse updates groups later in the list first, so an outer group whose last child
            // is a later nested group reads that group's final value. A group with no children, or
            // whose last child has no item, keeps its own sequence number.
            foreach (FilmStripCraftingElement filmStripCraftingHeader in filmStripCraftingElements.Where(x => x.CraftingElement.IsGroupType()).Reverse())
            {
                ICraftingDocumentElement lastElement = filmStripCraftingHeader.CraftingElement.Children.LastOrDefault();

                FilmStripCraftingElement lastItemInGroup = filmStripCraftingElements.Where(x => (x.CraftingElement).Equals(lastElement)).FirstOrDefault();
                if (lastItemInGroup != null)
                {
                    filmStripCraftingHeader.GroupLastSequence = lastItemInGroup.GroupLastSequence;
                }
            }

            foreach (FilmStripCraftingItem filmStripItem in filmstripCollection)
            {
                // Locked or hidden elements are never marked selected, even when the document
                // lists them as selected; a header and its group item share one element, so both
                // follow the same rule.
                if (selectedObjects.Contains(filmStripItem.CraftingElement) && !filmStripItem.CraftingElement.IsLocked && !filmStripItem.CraftingElement.IsHidden)
                {
                    filmStripItem.IsSelected = true;
                }

                //Set protected property of the item
                if (filmStripItem.CraftingElement.IsProtected())
                {
                    filmStripItem.IsProtected = true;
                }
            }

            //Set visibility of filmStrip items, it's visible, if the parent isn't collapsed
            foreach (FilmStripCraftingItem filmStripItem in filmstripCollection)
            {
                var element = filmStripItem.CraftingElement;

                //Check if the element is not null so that we can access its parent
                if (element?.Parent is not null)
                {
                    //If the element is not a group we will set the visibility to true, because it's parent is expanded
                    //To go deeper in whether the group is hidden or not we would have to recursively check each parent until we reach the root element
                    //This is not necassary right now, because the parent can only be collapsed when it's visible, since we can only collapse groups that are not hidden
                    if (!element.Parent.IsGroupType())
                    {
                        filmStripItem.IsVisible = true;
                    }
                }
            }

            // Runs after the parent pass, so it overrides the visibility set there for the same
            // items.
            IEnumerable<ICraftingDocumentElement> expandedGroups = CraftingDocument.ExpandedGroups;
            //Set visibility of the children, the expanded group itself is always visible
            foreach (FilmStripCraftingItem filmStripItem in filmstripCollection)
            {
                if (filmStripItem is FilmStripCraftingElement filmStripElement)
                {
                    var craftingDocumentElement = filmStripElement.CraftingElement;
                    // When the element is itself in ExpandedGroups, its item is visible exactly
                    // when IsGroupExpanded returns false.
                    if (expandedGroups.Contains(craftingDocumentElement))
                    {
                        filmStripItem.IsVisible = !craftingDocumentElement.IsGroupExpanded();
                    }

                    // The parent test comes second, so for an element whose parent is in
                    // ExpandedGroups the parent's expanded state decides the final visibility.
                    craftingDocumentElement = craftingDocumentElement.Parent;

                    if (expandedGroups.Contains(craftingDocumentElement))
                    {
                        filmStripItem.IsVisible = craftingDocumentElement.IsGroupExpanded();
                    }
                }
            }
        }
        /// <summary>
        /// Callers may overlap, so a counter is used rather than a flag: two starts and one stop
        /// leave it at 1. Interlocked keeps the count exact across threads, and the change
        /// notification is posted to the main thread so the binding is updated there.
        /// </summary>
        void StartSpinner(bool startNotStop)
        {
            if (startNotStop)
                Interlocked.Increment(ref _isFilmstripSpinnerVisibleCounter);
            else
                Interlocked.Decrement(ref _isFilmstripSpinnerVisibleCounter);

            MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(IsFilmstripSpinnerVisible)));
        }

        #region Properties for vertical sidebar buttons visibillity

        /// <summary>
        /// The private setter keeps this flag under the view model's control; in this code
        /// SetImagePrintButtonsVisibility sets it.
        /// </summary>
        public bool IsBreakApartVisible
        {
            get => _isBreakApartVisible;
            private set => SetProperty(ref _isBreakApartVisible, value);
        }

		public bool IsRemoveBackgroundVisible
		{
			get => _isRemoveBackgroundVisible;
			private set => SetProperty(ref _isRemoveBackgroundVisible, value);
		}
        #endregion
        public bool HasMixedImageTypes
        {
            get => _hasMixedImageTypes;
            set => SetProperty(ref _hasMixedImageTypes, value);
        }

        /// <summary>
        /// NaN and infinite inputs are dropped and the previous value is kept. Any other value is
        /// clamped, so 1.5 is stored as 0.9 and 0.05 as 0.1.
        /// </summary>
        public float ImageGuideOpacity
        {
            get => _imageGuideOpacity;

            set
            {
                if (float.IsNaN(value) || float.IsInfinity(value))
                {
                    return;
                }

                // Valid range is 0.1 - 0.9
                float finalValue = Math.Max(0.1f, Math.Min(0.9f, value));

                SetProperty(ref _imageGuideOpacity, finalValue);
            }
        }

        /// <summary>
        /// GetImageElementProperties sets this when the selected images have differing guide
        /// opacities; OnCraftingImageGuideOpacityChanged clears it.
        /// </summary>
        bool HasMixedImageGuideOpacity { get; set; }

        public ICollection<ImagePathTypeItem> ImagePathItemSource { get; set; }

        public ImagePathTypeItem SelectedImagePathItem
        {
            get => _selectedImagePathItem;
            set => SetProperty(ref _selectedImagePathItem, value);
        }

		public string ImageTabIcon
		{
			get => _imageTabIcon;
			set => SetProperty(ref _imageTabIcon, value);
		}

		public string SelectedImagePathItemName
        {
            get => _selectedImagePathItemName;
            set => SetProperty(ref _selectedImagePathItemName, value);
        }

        public HelpView.ID ImageTitleHelpID
        {
            get => _imageTitleHelpID;
            set => SetProperty(ref _imageTitleHelpID, value);
        }

		public HelpView.ID ImageHelpID
		{
			get => _imageHelpID;
			set => SetProperty(ref _imageHelpID, value);
		}

		public string CraftingImageName
        {
            get => _craftingImageName;
            set => SetProperty(ref _craftingImageName, value);
        }

        public bool IsImageNameAvailable
        {
            get => _isImageNameAvailable;
            set => SetProperty(ref _isImageNameAvailable, value);
        }

		public bool IsImageGuideVisible
		{
			get => _isImageGuideVisible;
			set => SetProperty(ref _isImageGuideVisible, value);
		}

		public bool IsImageSVGType
		{
			get => _IsImageSVGType;
			set => SetProperty(ref _IsImageSVGType, value);
		}
		public bool IsImageBitmapType
		{
			get => _IsImageBitmapType;
			set => SetProperty(ref _IsImageBitmapType, value);
		}

		public bool IsAddBorderToImageAvailable
		{
			get => _isAddBorderToImageAvailable;
			set => SetProperty(ref _isAddBorderToImageAvailable, value);
		}

        public bool IsAddBorderToImageAvailableEnabled
        {
            get => _isAddBorderToImageAvailableEnabled;
            set => SetProperty(ref _isAddBorderToImageAvailableEnabled, value);
        }

        /// <summary>
        /// Each read of this property builds a new Command bound to OnImageTypeChanged.
        /// </summary>
        public ICommand ImagePathTypeChanged => new Command(OnImageTypeChanged);
        /// <summary>
        /// Does nothing unless exactly one image is selected. The pre-undo function and the clone
        /// are taken before the rename, so a failed rename can be rolled back with funUndo, and the
        /// undo step is recorded only on success.
        /// </summary>
        public void OnCraftingImageNameChanged()
        {
            if (!IsImageNameAvailable)
                return;

			var storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (funUndo, counter) = CraftingDocument.CloneElementsBeforeMutation();
            if (!CraftingDocument.SetSelectedImagesName(CraftingImageName))
            {
                funUndo();
                return;
            }
            storePreUndo();
            Update_PopulateFilmstrip_SaveCCM();
        }
        public ICommand ConvertToCuttingPaths => new AsyncRelayCommand(OnConvertToCuttingPaths);
        public ICommand ConvertToPenPaths => new AsyncRelayCommand(OnConvertToPenPaths);
        public ICommand RemoveBackgroundCommand => new AsyncRelayCommand(OnRemoveBackground);
        public ICommand ImageNameCompleted => new Command(OnImageNameCompleted);

        /// <summary>
        /// The name entry can leave a trailing line break, so trailing carriage returns, line feeds
        /// and Unicode line separators (U+2028) are trimmed. Assigning the property raises the
        /// change notification.
        /// </summary>
        private void OnImageNameCompleted()
        {
            if(CraftingImageName != null)
            {
                // Fix issue with name ending in carriage return
                CraftingImageName = CraftingImageName.TrimEnd(new char[] { '\r', '\n', '\u2028' });
            }
        }

        /// <summary>
        /// Exactly two usage choices, Print and Guide, each with an English fallback label. This
        /// list must be set before SetSelectedImageType(CraftingUsage) runs, because that method
        /// falls back to its first entry.
        /// </summary>
        void SetImagePathItems()
        {
            ImagePathItemSource = new[]
            {
                new ImagePathTypeItem { Key = CraftingUsage.Print, Text = _i18n.GetString2(LanguageKeys.common_label_print, "Print") },
				new ImagePathTypeItem { Key = CraftingUsage.Guide, Text = _i18n.GetString2(LanguageKeys.crafting_image_dropdown_guide, "Guide") }
			};
        }
        /// <summary>
        /// All is true on an empty sequence, so with no images selected both IsImageSVGType and
        /// IsImageBitmapType are true. IsAddBorderToImageAvailable is set here and then set again
        /// to the same value by CheckIfBorderShouldBeEnabledImage.
        /// </summary>
        void InitImageElementProperties()
        {
            IEnumerable<ICraftingDocumentElement> selection = CraftingDocument.SelectedObjects;
            IEnumerable<ICraftingDocumentElement> selectionImage = selection.Where(x => x is ICraftingDocumentImageElement);

            SetImagePrintButtonsVisibility();

            IsImageNameAvailable = selectionImage.Count() == 1;
            IsImageSVGType = selectionImage.All(x => x.ElementType() == CraftingElementType.Svg);
            IsImageBitmapType = selectionImage.All(x => x.ElementType() == CraftingElementType.Bitmap);
            IsAddBorderToImageAvailable = selection.Count() == 1;

            GetImageElementProperties();
            CheckIfBorderShouldBeEnabledImage();
        }

        private void CheckIfBorderShouldBeEnabledImage()
        {
            var selectedImageElements = CraftingDocument.SelectedObjects
                .Where(x => x is ICraftingDocumentImageElement)
                .Select(x => x as ICraftingDocumentImageElement);

            // All is true when no images are selected. So a single selected element that is not an
            // image counts as a guide here, and the border option is then shown but disabled.
            var hasImageGuide = selectedImageElements.All(x => x != null && x.ContainedUsage == CraftingUsage.Guide);

            IsAddBorderToImageAvailable = CraftingDocument.SelectedObjects?.Count() == 1;
            IsAddBorderToImageAvailableEnabled = (CraftingDocument.SelectedObjects?.Count() == 1) && !hasImageGuide;
            // SetProperty only notifies when the value changes; this raises the notification again
            // so bindings refresh even when the value is unchanged.
            OnPropertyChanged(nameof(IsAddBorderToImageAvailableEnabled));
        }
        /// <summary>
        /// Both flags are cleared first, then set if any selected element is an SVG (break apart)
        /// or a bitmap (remove background). A mixed selection can turn on both.
        /// </summary>
        void SetImagePrintButtonsVisibility()
        {
            IsBreakApartVisible = false;
            IsRemoveBackgroundVisible = false;

            IEnumerable<ICraftingDocumentElement> selection = CraftingDocument.SelectedObjects;
            foreach (var element in selection)
            {
                CraftingElementType type = element.ElementType();
                if (type == CraftingElementType.Svg)
                {
                    IsBreakApartVisible = true;
                }

                if ( type == CraftingElementType.Bitmap)
                {
                    IsRemoveBackgroundVisible = true;
                }
            }
        }

        /// <summary>
        /// The usage item must be chosen before the parameterless SetSelectedImageType runs,
        /// because that overload reads SelectedImagePathItem.Key. A null usage means Print. The
        /// opacity goes through the clamping setter, so an out-of-range document value shows as 0.1
        /// to 0.9.
        /// </summary>
        void GetImageElementProperties()
        {
            CraftingImageName = CraftingDocument.GetSelectedImageName();
            var (mixsyle, selecteditem) = CraftingDocument.GetSelectedImageElementsType();
            HasMixedImageTypes = mixsyle == PathPropertyState.Multiple;

            SetSelectedImageType(selecteditem ?? CraftingUsage.Print);
            SetSelectedImageType();

            var (opacityState, selectedOpacity) = CraftingDocument.GetSelectedImagesGuideOpacity();
            HasMixedImageGuideOpacity = opacityState == PathPropertyState.Multiple;
            ImageGuideOpacity = selectedOpacity;
        }

        /// <summary>
        /// If the usage is not in the list, the first entry is used. First throws on an empty
        /// source, so ImagePathItemSource must be filled before this call; the second null check
        /// only catches a null entry.
        /// </summary>
        void SetSelectedImageType(CraftingUsage imageType)
        {
            ImagePathTypeItem selectedItem = ImTools.ArrayTools.FindFirst(ImagePathItemSource, x => x.Key == imageType);
            if (selectedItem == null)
            {
                selectedItem = ImagePathItemSource.First();
            }

            if (selectedItem == null)
            {
                return;
            }

            SelectedImagePathItem = selectedItem;
        }
        /// <summary>
        /// For mixed usage types the heading becomes the generic images label, the guide controls
        /// are hidden and the mixed help IDs are used, while ImageTabIcon keeps its last value. A
        /// key other than Print or Guide leaves every property as it was.
        /// </summary>
        void SetSelectedImageType()
        {
            if (HasMixedImageTypes)
            {
                SelectedImagePathItemName = _i18n.GetString(LanguageKeys.vault_file_service_file_type_images);
                IsImageGuideVisible = false;
                ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_mixed_types;
                ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_title_mixed_types;
                return;
            }

            switch (SelectedImagePathItem.Key)
            {
				case CraftingUsage.Print:
					ImageTabIcon = FontIcons.Tab_image_print;
					SelectedImagePathItemName = _i18n.GetString2(LanguageKeys.crafting_image_heading_image_print, "Image - Print");
                    IsImageGuideVisible = false;
                    ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_print;
                    ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_print_title;
                    break;
				case CraftingUsage.Guide:
					ImageTabIcon = FontIcons.Tab_image_guide;
					SelectedImagePathItemName = _i18n.GetString2(LanguageKeys.crafting_image_heading_image_guide, "Image - Guide");
                    IsImageGuideVisible = true;
                    ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_guide;
                    ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_guide_title;
                    break;
			}
		}

        /// <summary>
        /// Uses the same clone, undo-on-failure and record-on-success order as the rename. After a
        /// successful change it re-reads the panel properties and the border state, because the
        /// usage type decides the heading, the guide controls and whether border is enabled.
        /// </summary>
        void OnImageTypeChanged()
        {
            CraftingUsage imageChangeType = SelectedImagePathItem.Key;
            var storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (funUndo, counter) = CraftingDocument.CloneElementsBeforeMutation();
            if (!CraftingDocument.SetSelectedImageElementsType(imageChangeType))
            {
                funUndo();
                return;
            }
            storePreUndo();
            SvgElementCounter++;

            Update_PopulateFilmstrip_SaveCCM();
            GetImageElementProperties();
            CheckIfBorderShouldBeEnabledImage();
        }

        void OnCraftingImageGuideOpacityChanged()
        {
            // When the selection had mixed opacities, the first call only clears the flag and
            // applies nothing; the next call writes the current value to every selected image.
            if (HasMixedImageGuideOpacity)
            {
                HasMixedImageGuideOpacity = false;
                return;
            }

            var storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (funcUndo, counter) = CraftingDocument.CloneElementsBeforeMutation();
            if (!CraftingDocument.SetSelectedImagesGuideOpacity(ImageGuideOpacity))
            {
                funcUndo();
                return;
            }

            storePreUndo();
            SvgElementCounter++;
            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// Debounces opacity changes and does nothing while _pauseAddUndoRedo is above zero. Each
        /// call bumps the counter and starts a one-shot 500 ms timer, and only the timer whose
        /// stored counter is still current applies the change. For calls at 0, 200 and 400 ms, the
        /// counters are 1, 2 and 3; only the timer firing at 900 ms still matches and applies.
        /// </summary>
        [Obsolete]
        public void OnCraftingImageGuideOpacityDebounced()
        {
            if (_pauseAddUndoRedo > 0)
            {
                return;
            }

            _changeCraftingImageGuideOpacityCounter++;
            int storedCounter = _changeCraftingImageGuideOpacityCounter;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (storedCounter.Equals(_changeCraftingImageGuideOpacityCounter))
                {
                    OnCraftingImageGuideOpacityChanged();
                }
                // Returning false stops Device.StartTimer from repeating the callback.
                return false;
            });
        }
        /// <summary>
        /// Only NoCompatiblePathFound is treated as failure; it shows an alert and returns false so
        /// the caller can undo. Any other status returns true.
        /// </summary>
        async Task<bool> ConvertSelectedEmbeddedSvgsToCuttingPaths()
        {
            if (CraftingDocument.ConvertSelectedEmbeddedSvgsToCuttingPaths() == ExtractPathsStatus.NoCompatiblePathFound)
            {
                await _pageDialogService.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_convert_to_cutting_paths, "Convert to Cutting Paths"),
                                                         _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found, "Unable to convert - no compatible paths found"),
                                                         _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same contract as the cutting-path conversion, with the alert titled for prints.
        /// </summary>
        async Task<bool> ConvertSelectedEmbeddedSvgsToPrints()
        {
            if (CraftingDocument.ConvertSelectedEmbeddedSvgsToPrints() == ExtractPathsStatus.NoCompatiblePathFound)
            {
                await _pageDialogService.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_convert_to_prints, "Convert to Prints"),
                                                         _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found, "Unable to convert - no compatible paths found"),
                                                         _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return false;
            }

            return true;
        }
        /// <summary>
        /// On success, the first entry of CraftingPathPenItemSource is applied to the selected
        /// paths. If that list is empty, an empty key and width 1 are used.
        /// </summary>
        async Task<bool> ConvertSelectedEmbeddedSvgsToPens()
        {
            if (CraftingDocument.ConvertSelectedEmbeddedSvgsToPens() == ExtractPathsStatus.NoCompatiblePathFound)
            {
                await _pageDialogService.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_convert_to_pen_paths, "Convert to Pen Paths"),
                                                         _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found, "Unable to convert - no compatible paths found"),
                                                         _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return false;
            }

            CraftingPathPenTypeItem selectedPen = CraftingPathPenItemSource.FirstOrDefault();
            string key = selectedPen != null ? selectedPen.Key : "";
            float width = selectedPen != null ? selectedPen.PenWidth : 1;
            CraftingDocument.SetSelectedPathsPenType(key, width);

            return true;
        }
        /// <summary>
        /// Only the first selected element is tested. A raster image opens the image wizard in
        /// cut-to-paths mode; anything else goes to OnConvertToCuttingPaths2.
        /// </summary>
        async Task OnConvertToCuttingPaths()
        {
            IEnumerable<ICraftingDocumentElement> selection = CraftingDocument.SelectedObjects;
            var rasterImageElement = selection.FirstOrDefault() as RasterImageElement;
            if (rasterImageElement != null)
            {
                await _navigation.NavigateAsync("InsertImageWizardPage", new Dictionary<string, object> { { "RasterImageElement", rasterImageElement }, { "Type", InsertImageFileType.RASTERIMAGE }, { "SelectedInsertImageEnum", SelectedInsertImageEnum.CutToPaths } });
            }
            else
            {
                await OnConvertToCuttingPaths2();
            }
        }
        /// <summary>
        /// Wraps the pen conversion in the usual undo pattern. The conversion itself shows the
        /// alert on failure, and only a successful run bumps both SVG counters and refreshes the
        /// filmstrip.
        /// </summary>
        async Task OnConvertToPenPaths()
        {
            var storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (funUndo, counter) = CraftingDocument.CloneElementsBeforeMutation();

            if (!await ConvertSelectedEmbeddedSvgsToPens())
            {
                funUndo();
                return;
            }

            storePreUndo();
            SvgElementCounter++;
            SelectedSvgElementCounter++;
            Update_PopulateFilmstrip_SaveCCM();
        }
         /// <summary>
         /// Only acts when the first selected element is a raster image; it opens the wizard in
         /// remove-background mode. Other selections do nothing.
         /// </summary>
         async Task OnRemoveBackground()
        {
            IEnumerable<ICraftingDocumentElement> selection = CraftingDocument.SelectedObjects;
            var rasterImageElement = selection.FirstOrDefault() as RasterImageElement;
            if (rasterImageElement != null)
            {
                await _navigation.NavigateAsync("InsertImageWizardPage", new Dictionary<string, object> { { "RasterImageElement", rasterImageElement }, { "Type", InsertImageFileType.RASTERIMAGE }, { "SelectedInsertImageEnum", SelectedInsertImageEnum.RemoveBackground } });
            }
        }
        /// <summary>
        /// Only raster results with an image are handled; the image is re-encoded as PNG and
        /// replaces the edited element's content. Every other result type is ignored.
        /// </summary>
        void EditImage(InsertImageResult result)
        {
            // if result is bitmap
            if (result.Type == InsertImageFileType.RASTERIMAGE)
            {
                    if (result.Image != null)
                    {
                        using (MemoryStream stream = new MemoryStream(result.Image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray()))
                        {
                            CraftingDocument.EditPngOrJpg(stream, result.FileName);
                        }
                    }
                return;
            }
        }
        /// <summary>
        /// The branch taken depends on the result type. Raster results are inserted from the
        /// re-encoded PNG, and embedded SVGs are not inserted here. For all other types, FileResult
        /// is wrapped in a stream before the type checks, so it must not be null.
        /// </summary>
        void InsertImage(InsertImageResult result)
        {
            // if result is bitmap
            if (result.Type == InsertImageFileType.RASTERIMAGE)
            {
                if (result.Image != null)
                {
                    using (MemoryStream stream = new MemoryStream(result.Image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray()))
                    {
                        CraftingDocument.InsertPngOrJpg(stream, result.FileName);
                    }
                }
                return;
            }

            if (result.Type == InsertImageFileType.EMBEDDEDSVG)
            {
                return;
            }

            using (MemoryStream stream = new MemoryStream(result.FileResult))
            {
                if (result.Type == InsertImageFileType.SVG)
                {
                    // SVGs are inserted at the DPI from preferences, or the default that
                    // GetDPIforSVGOrDefault returns.
                    int curDpi = _preferences.GetDPIforSVGOrDefault();
                    CraftingDocument.InsertSVG(stream, result.FileName, curDpi);

                    return;
                }

                if (result.Type == InsertImageFileType.PNG || result.Type == InsertImageFileType.JPG)
                {
                    // A decoded image is preferred and re-encoded as PNG; if it is absent, the raw
                    // file bytes are passed through as they are. Other result types insert
                    // nothing.
                    if (result.Image != null)
                    {
                        using (MemoryStream image = new MemoryStream(result.Image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray()))
                        {
                            CraftingDocument.InsertPngOrJpg(image, result.FileName);
                        }
                    }
                    else
                    {
                        CraftingDocument.InsertPngOrJpg(stream, result.FileName);
                    }
                }
            }
        }
        string SelectedLetteringText { get; set; }
    }
}
