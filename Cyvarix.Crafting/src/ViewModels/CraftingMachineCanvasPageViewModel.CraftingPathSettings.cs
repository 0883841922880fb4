/*
 * Builds the option lists for path type, pen and guide colour, and keeps the path settings panel
 * in step with the paths selected in CraftingDocument. Most edit handlers follow one sequence:
 * make an undo function, clone the elements before mutation, call a CraftingDocument setter, call
 * the undo function, increment SvgElementCounter, call Update_PopulateFilmstrip_SaveCCM(false),
 * then reload the panel with GetCraftingPathSettings. Handlers whose setter returns a bool use it
 * to restore the cloned elements and skip the undo entry when the setter reports failure.
 * GetCraftingPathSettings reads every property back from the document, fills defaults for missing
 * values, sets the mixed-state flags and finally raises change notifications for the computed type
 * flags. The debounced variants delay an edit by 500 ms and drop it if a newer call arrived in the
 * meantime.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using System.Windows.Input;
using System.Timers;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Views;
using System.Collections.Generic;
using System;
using quasaBex.SewingAssistant;
using CraftingDocumentNS;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
       
        /// <summary>
        /// Rebuilds all three option lists and resets the lettering snapshot; cut and red are the
        /// initial selections, and the pen list comes from _craftingMaterialsService instead of a
        /// fixed table.
        /// </summary>
        private void SetCraftingPathItems()
        {
            // Eight fixed path types with localized labels; the array order is the order exposed
            // to bindings, and there is no entry for the Image type that
            // SetCraftingPathElementProperties also handles.
            CraftingPathItemSource = new[]
            {
                new CraftingPathTypeItem() { Key = CraftingPathType.print, Text = _i18n.GetString2(LanguageKeys.common_label_print, "Print") },
                new CraftingPathTypeItem() { Key = CraftingPathType.pen, Text = _i18n.GetString2(LanguageKeys.common_label_pen, "Pen") },
                new CraftingPathTypeItem() { Key = CraftingPathType.cut, Text = _i18n.GetString2(LanguageKeys.common_label_cut, MenuBtn_Cut) },
                new CraftingPathTypeItem() { Key = CraftingPathType.perforated_cut, Text = _i18n.GetString2(LanguageKeys.crafting_project_path_Perforated_Cut, "Perforated Cut") },
                new CraftingPathTypeItem() { Key = CraftingPathType.score, Text = _i18n.GetString2(LanguageKeys.crafting_project_path_score, "Score") },
                new CraftingPathTypeItem() { Key = CraftingPathType.engrave, Text = _i18n.GetString2(LanguageKeys.crafting_project_path_engrave, "Engrave") },
                new CraftingPathTypeItem() { Key = CraftingPathType.deboss, Text = _i18n.GetString2(LanguageKeys.crafting_project_path_deboss, "Deboss") },
                new CraftingPathTypeItem() { Key = CraftingPathType.guide, Text = _i18n.GetString2(LanguageKeys.crafting_image_dropdown_guide, "Guide") },
            };

            // Cut is always present in the array above, so this selection is non-null; the
            // IsSelectedCraftingPathType getters dereference SelectedCraftingPathItem.Key without
            // a null check.
            SelectedCraftingPathItem =
                CraftingPathItemSource.FirstOrDefault(x => x.Key == CraftingPathType.cut);

            // A new list on every call, with one item per service entry in the order returned:
            // NameKey becomes Key, Width becomes PenWidth and Name becomes Text. If the service
            // returns nothing, the list stays empty and pen conversion falls back to an empty key
            // and width 1.
            CraftingPathPenItemSource = new List<CraftingPathPenTypeItem>();
            foreach (var serverItem in _craftingMaterialsService.GetCraftingPenTypeSettings())
            {
                CraftingPathPenItemSource.Add(new CraftingPathPenTypeItem()
                {
                    Key = serverItem.NameKey,
                    PenWidth = serverItem.Width,
                    Text = serverItem.Name,
                });
            }

            // Six guide colours; red is also the fallback GetCraftingPathSettings uses when the
            // selection has no guide colour.
            CraftingGuideColorItemSource = new[]
            {
                new CraftingPathColorItem() { Key = CraftingDocumentNS.CraftingGuideColor.Red, Text = _i18n.GetString2(LanguageKeys.common_label_color_red, "Red") },
                new CraftingPathColorItem() { Key = CraftingDocumentNS.CraftingGuideColor.Yellow, Text = _i18n.GetString2(LanguageKeys.common_label_color_yellow, "Yellow") },
                new CraftingPathColorItem() { Key = CraftingDocumentNS.CraftingGuideColor.Green, Text = _i18n.GetString2(LanguageKeys.common_label_color_green, "Green") },
                new CraftingPathColorItem() { Key = CraftingDocumentNS.CraftingGuideColor.Cyan, Text = _i18n.GetString2(LanguageKeys.common_label_color_cyan, "Cyan") },
                new CraftingPathColorItem() { Key = CraftingDocumentNS.CraftingGuideColor.Blue, Text = _i18n.GetString2(LanguageKeys.common_label_color_blue, "Blue") },
                new CraftingPathColorItem() { Key = CraftingDocumentNS.CraftingGuideColor.Magenta,Text = _i18n.GetString2(LanguageKeys.common_label_color_magenta, "Magenta") },
            };

            SelectedCraftingPathColourItem =
                CraftingGuideColorItemSource.FirstOrDefault(x => x.Key == CraftingDocumentNS.CraftingGuideColor.Red);


            // Starts from an empty PathProperties and black material colour;
            // SetDefaultLetteringPathProperties overwrites both whenever the selection reports
            // path properties.
            SelectedLetteringPathProperties = new CraftingDocumentNS.PathProperties();
            SelectedLetteringMaterialColor = new CraftingDocumentNS.CraftingDocumentRGB() { r = 0, g = 0, b = 0, };
        }

        /// <summary>
        /// These collections are auto-properties, so assigning a new collection raises no change
        /// notification; bindings only see a replacement made before they first read the property.
        /// </summary>
        public ICollection<CraftingPathTypeItem> CraftingPathItemSource { get; set; }
        public ICollection<CraftingPathPenTypeItem> CraftingPathPenItemSource { get; set; }
        public ICollection<CraftingPathColorItem> CraftingGuideColorItemSource { set; get; }

        /// <summary>
        /// Setting this only notifies bindings of the new selection; the document is changed only
        /// when CraftingPathTypeChanged runs OnCraftingPathTypeChanged.
        /// </summary>
        public CraftingPathTypeItem SelectedCraftingPathItem
        {
            get => _selectedCraftingPathItem;
            set
            {
                SetProperty(ref _selectedCraftingPathItem, value);
            }
        }

        /// <summary>
        /// Each of these eight flags is false while the selection mixes path types and otherwise
        /// compares the selected key; for a selection holding one cut path and one score path, all
        /// eight return false. They have no backing field, so BumpSelectedCraftingPathType must
        /// raise their notifications.
        /// </summary>
        public bool IsSelectedCraftingPathTypePrint
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.print) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypePen
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.pen) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypeCut
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.cut) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypePerforatedCut
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.perforated_cut) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypeScore
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.score) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypeEngrave
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.engrave) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypeDeboss
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.deboss) return false;
                return true;
            }
        }

        public bool IsSelectedCraftingPathTypeGuide
        {
            get
            {
                if (HasMixedPathTypes) return false;
                if (SelectedCraftingPathItem.Key != CraftingPathType.guide) return false;
                return true;
            }
        }

        /// <summary>
        /// Guide colour chosen in the panel; it reaches the document only through
        /// CraftingPathGuideColorChanged.
        /// </summary>
        public CraftingPathColorItem SelectedCraftingPathColourItem
        {
            get => _selectedCraftingPathColourItem;
            set
            {
                SetProperty(ref _selectedCraftingPathColourItem, value);
            }
        }

        /// <summary>
        /// Pen chosen in the panel; OnCraftingPathPenChanged reads both its Key and its PenWidth.
        /// </summary>
        public CraftingPathPenTypeItem SelectedCraftingPathPenItem
        {
            get => _selectedCraftingPathPenItem;
            set
            {
                SetProperty(ref _selectedCraftingPathPenItem, value);
            }
        }

        /// <summary>
        /// Each read of these expression-bodied properties creates a new Command instance wrapping
        /// the handler.
        /// </summary>
        public ICommand CraftingPathTypeChanged => new Command(OnCraftingPathTypeChanged);
        public ICommand CraftingPathPenChanged => new Command(OnCraftingPathPenChanged);
        public ICommand CraftingPathNoStrokeCommand => new Command(OnCraftingPathNoStrokeCommand);
        public ICommand CraftingPathNoFillCommand => new Command(OnCraftingPathNoFillCommand);

        public ICommand CraftingPathGuideColorChanged => new Command(OnCraftingPathGuideColorChanged);

        /// <summary>
        /// Only trims the typed name; it does not call OnCraftingPathNameChanged, so it stores
        /// nothing in the document by itself.
        /// </summary>
        public ICommand PathNameCompleted => new Command(OnPathNameCompleted);

        /// <summary>
        /// TrimEnd strips any run of trailing CR, LF or U+2028, so "Leaf\r\n" becomes "Leaf", while
        /// line breaks in the middle stay; a null name stays null because of the ?. operator.
        /// </summary>
        private void OnPathNameCompleted()
        {
            // Remove newline chars from path name.
            // The newline character is not visible to the user
            CraftingPathName = CraftingPathName?.TrimEnd('\r', '\n', '\u2028');
        }


        public Views.HelpView.ID PathTitleHelpID
        {
            get => _pathTitleHelpID;
            set => SetProperty(ref _pathTitleHelpID, value);
        }

        /// <summary>
        /// Raises PropertyChanged for all eight computed type flags, because the
        /// SelectedCraftingPathItem setter notifies only itself and the flags cannot notify on
        /// their own.
        /// </summary>
        public void BumpSelectedCraftingPathType()
        {
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypePrint));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypePen));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypeCut));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypePerforatedCut));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypeScore));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypeEngrave));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypeDeboss));
            OnPropertyChanged(nameof(IsSelectedCraftingPathTypeGuide));
        }

        /// <summary>
        /// Snapshots the panel's current values into SelectedLetteringPathProperties and leaves
        /// fields null where they do not apply. Example: a cut path with a stroke and no fill gives
        /// PathType cut, Stroke and StrokeWidth set, and PenType, StrokeOpacity, Fill and
        /// GuideColor null. Reads PathType, PenType, the stroke, fill, opacity, guide and material
        /// values, so those must already be loaded.
        /// </summary>
        internal void SetDefaultLetteringPathProperties()
        {
            string penType = null;
            if (PathType == CraftingDocumentNS.CraftingPathType.pen)
            {
                penType = PenType;
            }

            CraftingDocumentNS.CraftingDocumentRGB? stroke = null;
            float? strokeWidth = null;
            if (HasStrokeColor)
            {
                // MAUI Color is converted to document RGB through a hex string round trip; the
                // width is only kept when there is a stroke colour.
                stroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
                strokeWidth = StrokeWidthInMm;
            }

            float? strokeOpacity = null;
            // Image paths share the guide opacity value, matching
            // SetCraftingPathElementProperties, which converts Image to guide.
            if (PathType == CraftingDocumentNS.CraftingPathType.guide
                || PathType == CraftingDocumentNS.CraftingPathType.Image)
            {
                strokeOpacity = PathGuideOpacity;
            }

            CraftingDocumentNS.CraftingDocumentRGB? fill = null;
            if (HasFillColor)
            {
                fill = CraftingDocumentNS.CraftingDocumentRGB.FromHex(FillColor.ToHex());
            }

            CraftingDocumentNS.CraftingGuideColor? guideColor = null;
            if (PathType == CraftingDocumentNS.CraftingPathType.guide)
            {  
                guideColor = GuideColor;
            }

            SelectedLetteringPathProperties = new CraftingDocumentNS.PathProperties()
            {
                PathType = PathType,
                PenType = penType,

                Stroke = stroke,
                StrokeWidth = strokeWidth,
                StrokeOpacity = strokeOpacity,

                Fill = fill,

                // Guide.
                GuideColor = guideColor
            };

            // Material colour is always copied, unlike the optional fields above.
            SelectedLetteringMaterialColor = CraftingDocumentNS.CraftingDocumentRGB.FromHex(MaterialColor.ToHex());
        }

        /// <summary>
        /// Returns early when the name element is hidden. CloneElementsBeforeMutation supplies a
        /// restore delegate; if SetSelectedPathsName returns false, the clone is restored and no
        /// undo entry is added. Unlike the other handlers, this one leaves SvgElementCounter
        /// unchanged.
        /// </summary>
        public void OnCraftingPathNameChanged()
        {
            if (!IsNamePathElementVisible) return;

            // The undo function is created before the clone and invoked only after the mutation
            // succeeds; the other handlers keep this same order.
            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (restoreElements, _) = CraftingDocument.CloneElementsBeforeMutation();

            if (!CraftingDocument.SetSelectedPathsName(CraftingPathName))
            {
                restoreElements();
                return;
            }

            addPreUndo();

            Update_PopulateFilmstrip_SaveCCM(false);

            // Reloads the panel so the bound name shows what the document actually stored.
            GetCraftingPathSettings();
        }

        /// <summary>
        /// If the selection has one uniform type equal to the chosen one, nothing happens. With
        /// mixed types the choice is always applied, so picking cut for a cut-plus-score selection
        /// turns every selected path into cut. The clone's restore delegate is discarded because
        /// the conversion has no success result to check.
        /// </summary>
        private void OnCraftingPathTypeChanged()
        {
            if (!HasMixedPathTypes)
            {
                if (SelectedCraftingPathItem.Key == PathType) return;
            }

            var newPathType = SelectedCraftingPathItem.Key;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();
            SetCraftingPathElementProperties(newPathType);
            addPreUndo();

            // Incremented after each applied mutation here and in every handler below except the
            // name handler.
            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();

            // Only the type handler re-checks the border state after reloading the settings.
            CheckIfBorderShouldbeEnabledPath();
        }

        /// <summary>
        /// Same shape as the type handler: with uniform pens a re-selection of the current pen is
        /// ignored, and with mixed pens the choice is always applied. The chosen pen's width is
        /// passed along with its key.
        /// </summary>
        private void OnCraftingPathPenChanged()
        {
            if (!HasMixedPenTypes)
            {
                if (SelectedCraftingPathPenItem.Key == PenType) return;
            }

            var newPen = SelectedCraftingPathPenItem.Key;
            var newPenWidth = SelectedCraftingPathPenItem.PenWidth;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsPenType(newPen, newPenWidth);
            addPreUndo();
            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// No early return: the colour and the current StrokeWidthInMm are applied and addPreUndo
        /// is called even if the colour did not change.
        /// </summary>
        public void OnCraftingPathStrokeColorChanged()
        {
            var newStroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
            var newStrokeWidth = StrokeWidthInMm;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsStrokeColor(newStroke, newStrokeWidth);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Returns when no selected path has a stroke and the selection is not mixed. The colour
        /// handed to SetSelectedPathsStrokeColorOff is the current fill colour, or white when there
        /// is no fill; a red fill therefore passes red.
        /// </summary>
        public void OnCraftingPathNoStrokeCommand()
        {
            if (!HasMixedStrokeColors && !HasStrokeColor) return;

            // FillColor is read before HasFillColor is checked; when there is no fill,
            // GetCraftingPathSettings has already set FillColor to white, and the branch below
            // also uses white.
            var newStroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(FillColor.ToHex());

            if (!HasFillColor)
            {
                newStroke = new CraftingDocumentNS.CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
            }

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsStrokeColorOff(newStroke);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Sends the new width together with the stroke colour, falling back to black when the
        /// selection has no stroke colour.
        /// </summary>
        public void OnPathThicknessChanged()
        {
            var newPathStrokeColor = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
            if (!HasStrokeColor)
            {
                newPathStrokeColor = new CraftingDocumentNS.CraftingDocumentRGB() { r = 0, g = 0, b = 0 };
            }

            var newPathStrokeWidth = StrokeWidthInMm;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsStrokeWidth(newPathStrokeWidth, newPathStrokeColor);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Applies StrokeCutLengthInMm; when the setter returns false, the cloned elements are
        /// restored and neither undo, counter nor refresh happens.
        /// </summary>
        private void OnCraftingPathCutLengthChanged()
        {
            var cutLength = StrokeCutLengthInMm;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (restoreElements, _) = CraftingDocument.CloneElementsBeforeMutation();

            if (!CraftingDocument.SetSelectedPathsStrokeCutLength(cutLength))
            {
                restoreElements();
                return;
            }

            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Same restore-on-false pattern as the cut length handler, for the gap length.
        /// </summary>
        private void OnCraftingPathGapLengthChanged()
        {
            var gapLength = StrokeGapLengthInMm;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (restoreElements, _) = CraftingDocument.CloneElementsBeforeMutation();

            if (!CraftingDocument.SetSelectedPathsStrokeGapLength(gapLength))
            {
                restoreElements();
                return;
            }

            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Unconditionally applies the current fill colour, recording undo even when it matches the
        /// existing fill.
        /// </summary>
        public void OnCraftingPathFillColorChanged()
        {
            var newFill = CraftingDocumentNS.CraftingDocumentRGB.FromHex(FillColor.ToHex());

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsFillColor(newFill);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Returns when nothing selected has a fill and the selection is not mixed. Passes the
        /// current stroke colour, or black if there is none, with StrokeWidthInMm to
        /// SetSelectedPathsFillColorOff.
        /// </summary>
        public void OnCraftingPathNoFillCommand()
        {
            if (!HasMixedFillColors && !HasFillColor) return;

            var newStroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
            var newStrokeWidth = StrokeWidthInMm;

            if (!HasStrokeColor)
            {
                newStroke = new CraftingDocumentNS.CraftingDocumentRGB() { r = 0, g = 0, b = 0 };
            }

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsFillColorOff(newStroke, newStrokeWidth);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Skips when the chosen colour equals GuideColor; unlike the type and pen handlers, this
        /// check does not consult HasMixedGuideColors. SelectedCraftingPathColourItem is
        /// dereferenced without a null check.
        /// </summary>
        private void OnCraftingPathGuideColorChanged()
        {
            if (SelectedCraftingPathColourItem.Key == GuideColor) return;


            var newGuideColor = SelectedCraftingPathColourItem.Key;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsGuideColor(newGuideColor);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Same restore-on-false pattern, applying PathGuideOpacity as the stroke opacity.
        /// </summary>
        private void OnCraftingPathGuideOpacityChanged()
        {
            var strokeOpacity = PathGuideOpacity;

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var (restoreElements, _) = CraftingDocument.CloneElementsBeforeMutation();

            if (!CraftingDocument.SetSelectedPathsStrokeOpacity(strokeOpacity))
            {
                restoreElements();
                return;
            }

            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        /// <summary>
        /// Each call increments the counter and captures its new value; the timer callback fires
        /// once after 500 ms (returning false stops repetition) and applies the change only if no
        /// later call changed the counter. Calls at 0, 200 and 400 ms give counters 1, 2 and 3; the
        /// callbacks at 500 and 700 ms see 3 and skip, and the one at 900 ms applies.
        /// </summary>
        [Obsolete]
        public void OnCraftingPathCutLengthDebounced()
        {
            _changeCraftingPathCutLengthCounter++;
            var counter = _changeCraftingPathCutLengthCounter;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (counter.Equals(_changeCraftingPathCutLengthCounter))
                {
                    OnCraftingPathCutLengthChanged();
                }
                return false;
            });
        }

        /// <summary>
        /// Same counter-based 500 ms debounce as the cut length variant, using its own counter, so
        /// cut and gap edits never cancel each other.
        /// </summary>
        [Obsolete]
        public void OnCraftingPathGapLengthDebounced()
        {
            _changeCraftingPathGapLengthCounter++;
            var counter = _changeCraftingPathGapLengthCounter;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (counter.Equals(_changeCraftingPathGapLengthCounter))
                {
                    OnCraftingPathGapLengthChanged();
                }
                return false;
            });
        }

        /// <summary>
        /// Same debounce again with a separate counter, ending in the guide opacity handler.
        /// </summary>
        [Obsolete]
        public void OnCraftingPathGuideOpacityDebounced()
        {
            _changeCraftingPathGuideOpacityCounter++;
            var counter = _changeCraftingPathGuideOpacityCounter;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (counter.Equals(_changeCraftingPathGuideOpacityCounter))
                {
                    OnCraftingPathGuideOpacityChanged();
                }
                return false;
            });
        }

        /// <summary>
        /// Applies the panel's material colour to every selected path without comparing it to the
        /// current value.
        /// </summary>
        public void OnCraftingPathMaterialColorChanged()
        {
            var newPathMaterialColor = CraftingDocumentNS.CraftingDocumentRGB.FromHex(MaterialColor.ToHex());

            var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
            CraftingDocument.CloneElementsBeforeMutation();

            CraftingDocument.SetSelectedPathsMaterialColor(newPathMaterialColor);
            addPreUndo();

            ++SvgElementCounter;

            Update_PopulateFilmstrip_SaveCCM(false);

            GetCraftingPathSettings();
        }

        void StopPathThicknessChangedTimer()
        {
        }

        void StartPathThicknessChangedTimer()
        {
        }

        /// <summary>
        /// The timer's Elapsed event can arrive off the UI thread, so the work is posted to the
        /// main thread before the view model and document are touched.
        /// </summary>
        void PathThicknessChangedTimerElapsed(object sender, ElapsedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StopPathThicknessChangedTimer();
                OnPathThicknessChanged();
            });
        }

        /// <summary>
        /// Any pending timer is stopped first; with withDelay false the thickness is applied at
        /// once.
        /// </summary>
        public void PathThicknessChanged(bool withDelay)
        {
            StopPathThicknessChangedTimer();

            if (!withDelay)
            {
                OnPathThicknessChanged();
                return;
            }

            StartPathThicknessChangedTimer();
        }

        /// <summary>
        /// Converts the selected paths to the given type; an enum value without a case leaves the
        /// document unchanged.
        /// </summary>
        internal void SetCraftingPathElementProperties(CraftingDocumentNS.CraftingPathType newPathType)
        {
            switch (newPathType)
            {
                case CraftingDocumentNS.CraftingPathType.print:
                    CraftingDocument.ConvertSelectedPathsToPrint();
                    break;

                case CraftingDocumentNS.CraftingPathType.pen:
                    // Pen conversion always uses the first pen in the list, not
                    // SelectedCraftingPathPenItem; with an empty list it passes an empty key and
                    // width 1.
                    var penItem = CraftingPathPenItemSource.FirstOrDefault();
                    var newPen = penItem?.Key ?? "";
                    float newPenWidth = penItem?.PenWidth ?? 1;
                    CraftingDocument.ConvertSelectedPathsToPen(newPen, newPenWidth);
                    break;

                case CraftingDocumentNS.CraftingPathType.cut:
                    CraftingDocument.ConvertSelectedPathsToCut();
                    break;

                case CraftingDocumentNS.CraftingPathType.perforated_cut:
                    CraftingDocument.ConvertSelectedPathsToPerforatedCut();
                    break;

                case CraftingDocumentNS.CraftingPathType.score:
                    CraftingDocument.ConvertSelectedPathsToScore();
                    break;

                case CraftingDocumentNS.CraftingPathType.engrave:
                    CraftingDocument.ConvertSelectedPathsToEngrave();
                    break;

                case CraftingDocumentNS.CraftingPathType.deboss:
                    CraftingDocument.ConvertSelectedPathsToDeboss();
                    break;

                case CraftingDocumentNS.CraftingPathType.guide:
                    CraftingDocument.ConvertSelectedPathsToGuide();
                    break;

                // Image is converted with the guide conversion, so the result is a guide path.
                case CraftingDocumentNS.CraftingPathType.Image:
                    CraftingDocument.ConvertSelectedPathsToGuide();
                    break;
            }
        }

        /// <summary>
        /// Reloads every panel property from the current selection. Each document getter returns a
        /// state and a nullable value: the state sets the HasMixed flag, and a null value is
        /// replaced by a default so bound controls always have something to show. The only return
        /// is true.
        /// </summary>
        internal bool GetCraftingPathSettings()
        {
            CraftingPathName = CraftingDocument.GetSelectedPathName();

            // Type.
            var (hasPathProperties, selectedPathProperties) = CraftingDocument.GetSelectedPathProperties();
            // selectedPathProperties is used here even when hasPathProperties is false; that flag
            // only gates the lettering snapshot at the end.
            HasMixedPathTypes = (selectedPathProperties.PathTypeState == CraftingDocumentNS.PathPropertyState.mixed);
            PathType = selectedPathProperties.PathType;
            SetSelectedCraftingPathType(PathType);

            // Runs after SetSelectedCraftingPathType so it receives the key of the freshly synced
            // selection.
            SelectedDropDown(SelectedCraftingPathItem.Key);

            // Pen type.
            HasMixedPenTypes = (selectedPathProperties.PenTypeState == CraftingDocumentNS.PathPropertyState.mixed);
            PenType = selectedPathProperties.PenType;
            SetSelectedCraftingPenType(PenType);

            // Stroke.
            var (strokeColorState, strokeColor) = CraftingDocument.GetSelectedPathStrokeColor();
            HasMixedStrokeColors = (strokeColorState == CraftingDocumentNS.PathPropertyState.mixed);
            // HasStrokeColor and HasStrokeSize both follow whether a stroke colour exists; a
            // missing stroke is still shown as black in StrokeColor while HasStrokeColor is false.
            HasStrokeColor = strokeColor.HasValue;
            HasStrokeSize = strokeColor.HasValue;
            strokeColor ??= new CraftingDocumentNS.CraftingDocumentRGB() { r = 0, g = 0, b = 0 };
            // Document hex is converted back to a MAUI Color, the reverse of the FromHex calls in
            // the handlers.
            StrokeColor = Microsoft.Maui.Graphics.Color.FromArgb(strokeColor.Value.Hex);

            var (strokeWidthState, strokeWidthInMm) = CraftingDocument.GetSelectedPathStrokeWidth();
            HasMixedStrokeWidths = (strokeWidthState == CraftingDocumentNS.PathPropertyState.mixed);
            // Default stroke width is 1mm.
            strokeWidthInMm ??= 1;
            StrokeWidthInMm = strokeWidthInMm.Value;

            var (strokeCutLengthState, strokeCutLengthInMm) = CraftingDocument.GetSelectedPathStrokeCutLength();
            HasMixedStrokeCutLengths = (strokeCutLengthState == CraftingDocumentNS.PathPropertyState.mixed);
            // Default stroke cut length is 3mm.
            strokeCutLengthInMm ??= 3.0f;
            StrokeCutLengthInMm = strokeCutLengthInMm.Value;

            var (strokeGapLengthState, strokeGapLengthInMm) = CraftingDocument.GetSelectedPathStrokeGapLength();
            HasMixedStrokeGapLengths = (strokeGapLengthState == CraftingDocumentNS.PathPropertyState.mixed);
            // Default stroke gap length is 3mm.
            strokeGapLengthInMm ??= 3.0f;
            StrokeGapLengthInMm = strokeGapLengthInMm.Value;

            var (pathHasMixedStrokeOpacity, pathStrokeOpacity) = CraftingDocument.GetSelectedPathStrokeOpacity();
            // Default opacity is 50%.
            pathStrokeOpacity ??= 0.5f;
            PathGuideOpacity = pathStrokeOpacity.Value;

            var (fillColorState, fillColor) = CraftingDocument.GetSelectedPathFillColor();
            HasMixedFillColors = (fillColorState == CraftingDocumentNS.PathPropertyState.mixed);
            HasFillColor = fillColor.HasValue;
            // A missing fill is shown as white, which OnCraftingPathNoStrokeCommand also relies on
            // when it reads FillColor.
            fillColor ??= new CraftingDocumentNS.CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
            FillColor = Microsoft.Maui.Graphics.Color.FromArgb(fillColor.Value.Hex);

            var (guideColorState, guideColor) = CraftingDocument.GetSelectedPathGuideColor();
            HasMixedGuideColors = (guideColorState == CraftingDocumentNS.PathPropertyState.mixed);
            // Red matches the initial guide colour chosen in SetCraftingPathItems.
            guideColor ??= CraftingDocumentNS.CraftingGuideColor.Red;
            SetSelectedGuideColor(guideColor.Value);

            var (materialColorState, materialColor) = CraftingDocument.GetSelectedPathMaterialColor();
            HasMixedMaterialColors = (materialColorState == CraftingDocumentNS.PathPropertyState.mixed);
            // A missing material colour is shown as white.
            materialColor ??= new CraftingDocumentNS.CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
            MaterialColor = Microsoft.Maui.Graphics.Color.FromArgb(materialColor.Value.Hex);

            // Retain text input (lettering), if present.
            if (hasPathProperties)
            {
                // Must run after all the assignments above, because
                // SetDefaultLetteringPathProperties reads PathType, PenType, stroke, fill,
                // opacity, guide and material values from this view model.
                SetDefaultLetteringPathProperties();
            }

            // Raised last so the computed type flags see both the new HasMixedPathTypes and the
            // newly selected type item.
            BumpSelectedCraftingPathType();

            return true;

        }
    }
}
