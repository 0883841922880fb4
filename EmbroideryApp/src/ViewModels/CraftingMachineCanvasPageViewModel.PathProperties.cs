/*
 * Holds the bindable state and change handlers for the path-properties panel of the crafting
 * canvas. Panel values such as stroke, fill, guide and material colors, stroke width, cut and gap
 * lengths and path or pen type are applied to the selected paths of CraftingDocument. Most
 * handlers run the same sequence: get an undo function from MakeAddPreUndoFunction, call
 * CloneElementsBeforeMutation, make one SetSelectedPaths* or ConvertSelectedPathsTo* call, invoke
 * the undo function, increment SvgElementCounter, call Update_PopulateFilmstrip_SaveCCM, and end
 * with GetCraftingPathSettings. SetCraftingPathItems fills the dropdown sources and default
 * selections that the path-type flags and the PEN conversion read, so it has to run before them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Converters;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels.Selector;
using EmbroideryApp.Views;
using EmbroideryApp.Views.CraftingMachine;
using ImTools;
using ImTools.Tools;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Services.ProcessServices;
using quasaBex.CraftingSewingAssistant;
using quasaBex.CraftingSewingAssistant.Canvas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Color = Microsoft.Maui.Graphics.Color;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel,
    ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    #region Properties for Path Elements

    /// <summary>
    /// Decides between real and fallback colors elsewhere in this file. When it is false, lettering
    /// defaults get a null stroke, and the thickness and no-fill handlers send black (0,0,0)
    /// instead of StrokeColor.
    /// </summary>
    public bool HasStrokeColor
    {
        get => _hasStrokeColor;
        set => SetProperty(ref _hasStrokeColor, value);
    }

    /// <summary>
    /// Handed to the document by converting through hex (StrokeColor.ToHex, then
    /// CraftingDocumentRGB.FromHex), so only the channels that survive that round trip reach the
    /// paths.
    /// </summary>
    public Color StrokeColor
    {
        get => _strokeColor;
        set => SetProperty(ref _strokeColor, value);
    }

    public bool HasMixedStrokeWidths
    {
        get => _hasMixedStrokeWidths;
        set => SetProperty(ref _hasMixedStrokeWidths, value);
    }

    /// <summary>
    /// Sent together with a stroke color in the stroke-color, thickness and no-fill handlers.
    /// SetDefaultLetteringPathProperties copies it only when HasStrokeColor is true.
    /// </summary>
    public float StrokeWidthInMm
    {
        get => _strokeWidthInMm;
        set => SetProperty(ref _strokeWidthInMm, value);
    }

    public bool HasMixedStrokeCutLengths
    {
        get => _hasMixedStrokeCutLengths;
        set => SetProperty(ref _hasMixedStrokeCutLengths, value);
    }

    /// <summary>
    /// OnCraftingPathCutLengthChanged reads this when it runs, not when the debounce starts. A
    /// delayed apply therefore uses whatever value the property holds after the last edit.
    /// </summary>
    public float StrokeCutLengthInMm
    {
        get => _strokeCutLengthInMm;
        set => SetProperty(ref _strokeCutLengthInMm, value);
    }

    public bool HasMixedStrokeGapLengths
    {
        get => _hasMixedStrokeGapLengths;
        set => SetProperty(ref _hasMixedStrokeGapLengths, value);
    }

    /// <summary>
    /// Like the cut length, this is read at the moment OnCraftingPathGapLengthChanged runs, so the
    /// debounced call applies the latest value.
    /// </summary>
    public float StrokeGapLengthInMm
    {
        get => _strokeGapLengthInMm;
        set => SetProperty(ref _strokeGapLengthInMm, value);
    }
    
    /// <summary>
    /// OnCraftingPathNoFillCommand reads this. When it is true, removing fill goes ahead even if
    /// HasFillColor is false.
    /// </summary>
    public bool HasMixedFillColors
    {
        get => _hasMixedFillColors;
        set => SetProperty(ref _hasMixedFillColors, value);
    }

    public bool HasStrokeSize { get => _hasStrokeSize; set => SetProperty(ref _hasStrokeSize, value); }

    /// <summary>
    /// When HasFillColor is false, OnCraftingPathNoStrokeCommand uses white (255,255,255) instead
    /// of FillColor. SetDefaultLetteringPathProperties then leaves Fill null.
    /// </summary>
    public bool HasFillColor { get => _hasFillColor; set => SetProperty(ref _hasFillColor, value); }
    public Color FillColor { get => _fillColor; set => SetProperty(ref _fillColor, value); }
    
    public bool HasMixedGuideColors
    {
        get => _hasMixedGuideColors;
        set => SetProperty(ref _hasMixedGuideColors, value);
    }

    /// <summary>
    /// A plain auto-property with no SetProperty call. OnCraftingPathGuideColorChanged compares the
    /// dropdown choice against it to skip an apply when the value is unchanged.
    /// </summary>
    public CraftingDocumentNS.CraftingGuideColor GuideColor { get; set; }
    
    /// <summary>
    /// Copied into lettering defaults only for GUIDE paths. The debounced opacity handler reads it
    /// when it fires.
    /// </summary>
    public float PathGuideOpacity { get => _pathGuideOpacity; set => SetProperty(ref _pathGuideOpacity, value); }
    
    public bool HasMixedMaterialColors
    {
        get => _hasMixedMaterialColors;
        set => SetProperty(ref _hasMixedMaterialColors, value);
    }
    
    /// <summary>
    /// Converted to a document RGB both for lettering defaults and for
    /// OnCraftingPathMaterialColorChanged. No has-color flag guards it, so it must be non-null
    /// whenever either runs.
    /// </summary>
    public Color MaterialColor { get => _materialColor; set => SetProperty(ref _materialColor, value); }
    
    /// <summary>
    /// OnCraftingPathNameChanged returns at once while this is false, so renaming only reaches the
    /// document when the name field is shown.
    /// </summary>
    public bool IsNamePathElementVisible
    {
        get => _isNamePathElementVisible;
        set => SetProperty(ref _isNamePathElementVisible, value);
    }
    
    public bool IsWeldPathElementVisible
    {
        get => _isWeldPathElementVisible;
        set => SetProperty(ref _isWeldPathElementVisible, value);
    }
    
    public bool IsMakeHolesAvailable
    {
        get => _isMakeHolesAvailable;
        set => SetProperty(ref _isMakeHolesAvailable, value);
    }
    
    public bool IsBreakOutHolesAvailable
    {
        get => _isBreakOutHolesAvailable;
        set => SetProperty(ref _isBreakOutHolesAvailable, value);
    }
    
    public bool IsAddBorderPathElementVisible
    {
        get => _isAddBorderPathElementVisible;
        set => SetProperty(ref _isAddBorderPathElementVisible, value);
    }
    
    public bool IsAddBorderPathElementEnabled
    {
        get => _isAddBorderPathElementEnabled;
        set => SetProperty(ref _isAddBorderPathElementEnabled, value);
    }
    
    /// <summary>
    /// Each read of these expression-bodied properties builds a new Command wrapping the handler. A
    /// binding gets whichever instance it read.
    /// </summary>
    public System.Windows.Input.ICommand WeldCommand => new Command(OnWeldSelectedPaths);
    public System.Windows.Input.ICommand MakeHolesCommand => new Command(OnCombineSelected);
    public System.Windows.Input.ICommand BreakOutHolesCommand => new Command(OnUncombineSelected);
    
    #endregion
    #region Properties for Lettering Paths

    /// <summary>
    /// Snapshot of panel settings for lettering. SetCraftingPathItems starts it as an empty
    /// PathProperties, and SetDefaultLetteringPathProperties replaces it.
    /// </summary>
    CraftingDocumentNS.PathProperties SelectedLetteringPathProperties { get; set; }
    CraftingDocumentNS.CraftingDocumentRGB SelectedLetteringMaterialColor { get; set; }

    /// <summary>
    /// Builds the three dropdown sources and picks the defaults: CUT for path type, RED for guide
    /// color, an empty lettering snapshot and black material. Each FindFirst runs after its list is
    /// assigned because it searches that list.
    /// </summary>
    void SetCraftingPathItems()
    {
        CraftingPathItemSource =
        [
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.PRINT, Text = _i18n.GetString(LanguageKeys.common_label_print ,"Print")
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.PEN, Text = _i18n.GetString(LanguageKeys.common_label_pen ,"Pen")
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.CUT, Text = _i18n.GetString(LanguageKeys.common_label_cut ,MenuBtn_Cut)
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.PERFORATED_CUT, Text = _i18n.GetString(LanguageKeys.crafting_project_path_Perforated_Cut, "Perforated Cut")
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.SCORE, Text = _i18n.GetString(LanguageKeys.crafting_project_path_score, "Score")
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.ENGRAVE, Text = _i18n.GetString(LanguageKeys.crafting_project_path_engrave, "Engrave")
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.DEBOSS, Text = _i18n.GetString(LanguageKeys.crafting_project_path_deboss, "Deboss")
            },
            new CraftingPathTypeItem
            {
                Key = CraftingDocumentNS.CraftingPathType.GUIDE, Text = _i18n.GetString(LanguageKeys.crafting_image_dropdown_guide, "Guide")
            },
        ];
        SelectedCraftingPathItem = CraftingPathItemSource.FindFirst(x => x.Key == CraftingDocumentNS.CraftingPathType.CUT);

        // An empty collection expression aimed at ICollection gives a mutable List, so the Add
        // calls below work. The pens keep the order returned by GetCraftingPenTypeSettings, and
        // SetCraftingPathElementProperties uses the first one as the default pen.
        CraftingPathPenItemSource = [];
        foreach (var penType in _craftingMaterialsService.GetCraftingPenTypeSettings())
        {
            CraftingPathPenItemSource.Add(new CraftingPathPenTypeItem
            {
                Key = penType.NameKey,
                PenWidth = penType.Width,
                Text = penType.Name
            });
        }

        CraftingGuideColorItemSource =
        [
            new CraftingPathColorItem
            {
                Key = CraftingDocumentNS.CraftingGuideColor.RED, Text = _i18n.GetString(LanguageKeys.common_label_color_red, "Red")
            },
            new CraftingPathColorItem
            {
                Key = CraftingDocumentNS.CraftingGuideColor.YELLOW, Text = _i18n.GetString(LanguageKeys.common_label_color_yellow, "Yellow")
            },
            new CraftingPathColorItem
            {
                Key = CraftingDocumentNS.CraftingGuideColor.GREEN, Text = _i18n.GetString(LanguageKeys.common_label_color_green, "Green")
            },
            new CraftingPathColorItem
            {
                Key = CraftingDocumentNS.CraftingGuideColor.CYAN, Text = _i18n.GetString(LanguageKeys.common_label_color_cyan, "Cyan")
            },
            new CraftingPathColorItem
            {
                Key = CraftingDocumentNS.CraftingGuideColor.BLUE, Text = _i18n.GetString(LanguageKeys.common_label_color_blue, "Blue")
            },
            new CraftingPathColorItem
            {
                Key = CraftingDocumentNS.CraftingGuideColor.MAGENTA, Text = _i18n.GetString(LanguageKeys.common_label_color_magenta, "Magenta")
            },
        ];
        
        SelectedCraftingPathColourItem = CraftingGuideColorItemSource.FindFirst(x => x.Key == CraftingDocumentNS.CraftingGuideColor.RED);

        // The lettering snapshot starts with every optional field unset, and the material starts
        // as black. These are the values until SetDefaultLetteringPathProperties runs.
        SelectedLetteringPathProperties = new CraftingDocumentNS.PathProperties();

        SelectedLetteringMaterialColor = new CraftingDocumentNS.CraftingDocumentRGB
        {
            r = 0,
            g = 0,
            b = 0,
        };
    }
    
    public System.Collections.Generic.ICollection<CraftingPathTypeItem> CraftingPathItemSource { get; set; }
    
    public System.Collections.Generic.ICollection<CraftingPathPenTypeItem> CraftingPathPenItemSource { get; set; }
    
    public System.Collections.Generic.ICollection<CraftingPathColorItem> CraftingGuideColorItemSource { get; set; }

    public CraftingPathTypeItem SelectedCraftingPathItem
    {
        get => _selectedCraftingPathItem;
        set => SetProperty(ref _selectedCraftingPathItem, value);
    }

    /// <summary>
    /// A computed flag with no backing field, so SetProperty never notifies it.
    /// BumpSelectedCraftingPathType raises the change for it and the seven flags below. Every flag
    /// returns false while HasMixedPathTypes is true.
    /// </summary>
    public bool IsSelectedCraftingPathTypePrint
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            // This dereferences SelectedCraftingPathItem, so the item must be set
            // (SetCraftingPathItems sets it to CUT) before the flag is read with unmixed types.
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.PRINT)
            {
                return false;
            }
            return true;
        }
    }
    
    /// <summary>
    /// Same pattern as the print flag, matching PEN. With mixed types none of the eight flags is
    /// true.
    /// </summary>
    public bool IsSelectedCraftingPathTypePen
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.PEN)
            {
                return false;
            }
            return true;
        }
    }
    
    /// <summary>
    /// Matches CUT. This is the flag that holds right after SetCraftingPathItems, because CUT is
    /// the default selection.
    /// </summary>
    public bool IsSelectedCraftingPathTypeCut
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.CUT)
            {
                return false;
            }
            return true;
        }
    }
    
    public bool IsSelectedCraftingPathTypePerforatedCut
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.PERFORATED_CUT)
            {
                return false;
            }
            return true;
        }
    }
    
    public bool IsSelectedCraftingPathTypeScore
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.SCORE)
            {
                return false;
            }
            return true;
        }
    }
    
    public bool IsSelectedCraftingPathTypeEngrave
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.ENGRAVE)
            {
                return false;
            }
            return true;
        }
    }
    
    public bool IsSelectedCraftingPathTypeDeboss
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.DEBOSS)
            {
                return false;
            }
            return true;
        }
    }
    
    /// <summary>
    /// Matches GUIDE. This is the only type for which SetDefaultLetteringPathProperties keeps guide
    /// color and stroke opacity.
    /// </summary>
    public bool IsSelectedCraftingPathTypeGuide
    {
        get
        {
            if (HasMixedPathTypes)
            {
                return false;
            }
            
            if (SelectedCraftingPathItem.Key != CraftingDocumentNS.CraftingPathType.GUIDE)
            {
                return false;
            }
            return true;
        }
    }

    public CraftingPathColorItem SelectedCraftingPathColourItem
    {
        get => _selectedCraftingPathColourItem;
        set => SetProperty(ref _selectedCraftingPathColourItem, value);
    }
    
    public CraftingPathPenTypeItem SelectedCraftingPathPenItem
    {
        get => _selectedCraftingPathPenItem;
        set => SetProperty(ref _selectedCraftingPathPenItem, value);
    }
    
    public System.Windows.Input.ICommand CraftingPathTypeChanged => new Command(OnCraftingPathTypeChanged);
    public System.Windows.Input.ICommand CraftingPathPenChanged => new Command(OnCraftingPathPenChanged);
    public System.Windows.Input.ICommand CraftingPathNoStrokeCommand => new Command(OnCraftingPathNoStrokeCommand);

    public System.Windows.Input.ICommand CraftingPathNoFillCommand => new Command(OnCraftingPathNoFillCommand);
    
    public System.Windows.Input.ICommand CraftingPathGuideColorChanged => new Command(OnCraftingPathGuideColorChanged);

    public System.Windows.Input.ICommand PathNameCompleted => new Command(OnPathNameCompleted);

    /// <summary>
    /// Strips trailing carriage returns, line feeds and the Unicode line separator U+2028 left by
    /// an Enter key, for example "Star\r\n" becomes "Star". A null name stays null because of the
    /// ?. call.
    /// </summary>
    private void OnPathNameCompleted()
    {
        CraftingPathName = CraftingPathName?.TrimEnd('\r', '\n', '\u2028');
    }
    
    public HelpView.ID PathTitleHelpID { get => _pathTitleHelpID; set => SetProperty(ref _pathTitleHelpID, value); }

    /// <summary>
    /// Raises PropertyChanged for all eight computed type flags at once. Call it whenever
    /// SelectedCraftingPathItem or HasMixedPathTypes changes, because the flags cannot notify
    /// themselves.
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
    /// Copies the current panel state into the lettering snapshot. Fields that do not apply to the
    /// path type stay null. For example, GUIDE with HasStrokeColor false gives PenType null, Stroke
    /// and StrokeWidth null, StrokeOpacity = PathGuideOpacity and GuideColor = GuideColor.
    /// </summary>
    internal void SetDefaultLetteringPathProperties()
    {
        string? penType = null;
        if (PathType == CraftingDocumentNS.CraftingPathType.PEN)
        {
            penType = PenType;
        }
        
        CraftingDocumentNS.CraftingDocumentRGB? stroke = null;
        float? strokeWidth = null;
        if (HasStrokeColor)
        {
            // Stroke color and width are set as a pair. Either both come from the panel or both
            // stay null.
            stroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
            strokeWidth = StrokeWidthInMm;
        }

        float? strokeOpacity = null;
        if (PathType == CraftingDocumentNS.CraftingPathType.GUIDE)
        {
            strokeOpacity = PathGuideOpacity;
        }
        
        CraftingDocumentNS.CraftingDocumentRGB? fill = null;
        if (HasFillColor)
        {
            fill = CraftingDocumentNS.CraftingDocumentRGB.FromHex(FillColor.ToHex());
        }
        
        CraftingDocumentNS.CraftingGuideColor? guideColor = null;
        if (PathType == CraftingDocumentNS.CraftingPathType.GUIDE)
        {
            guideColor = GuideColor;
        }

        SelectedLetteringPathProperties = new CraftingDocumentNS.PathProperties
        {
            PathType = PathType,
            PenType = penType,
            Stroke = stroke,
            StrokeWidth = strokeWidth,
            StrokeOpacity = strokeOpacity,
            Fill = fill,
            GuideColor = guideColor
        };

        // The material color is converted every time, whatever the path type and fill or stroke
        // flags are.
        SelectedLetteringMaterialColor = CraftingDocumentNS.CraftingDocumentRGB.FromHex(MaterialColor.ToHex());
    }
    
    /// <summary>
    /// Sets the name on the selected paths. Unlike the other handlers here, it does not increment
    /// SvgElementCounter.
    /// </summary>
    public void OnCraftingPathNameChanged()
    {
        if (IsNamePathElementVisible == false)
        {
            return;
        }
        
        // The undo function is created before any change. It is called only after the document
        // reports success, so a rejected rename never reaches it.
        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        var (cloneAction, wasCloned) = CraftingDocument.CloneElementsBeforeMutation();
        // A false result means the name was not applied. The action returned by
        // CloneElementsBeforeMutation runs instead of the undo step, and no refresh or save
        // follows.
        if (!CraftingDocument.SetSelectedPathsName(CraftingPathName))
        {
            cloneAction();
            return;
        }

        undoFn();

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Applies the dropdown's path type to the selection. The same-type shortcut is skipped when
    /// types are mixed. For example, with CUT and SCORE selected, choosing CUT still converts every
    /// path to CUT.
    /// </summary>
    private void OnCraftingPathTypeChanged()
    {
        if (HasMixedPathTypes == false)
        {
            if (SelectedCraftingPathItem.Key == PathType)
            {
                return;
            }
        }

        var newPathType = SelectedCraftingPathItem.Key;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        // The conversion runs between the clone and undoFn, following the same undo sequence as
        // the other handlers.
        SetCraftingPathElementProperties(newPathType);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();

        // Runs last, after the settings refresh, so the border check sees the converted paths.
        CheckIfBorderShouldbeEnabledPath();
    }

    /// <summary>
    /// Applies the chosen pen key and width. Like the type handler, it skips only when pens are not
    /// mixed and the key already equals PenType.
    /// </summary>
    private void OnCraftingPathPenChanged()
    {
        if (HasMixedPenTypes == false)
        {
            if (SelectedCraftingPathPenItem.Key == PenType)
            {
                return;
            }
        }

        var penType = SelectedCraftingPathPenItem.Key;
        var penWidth = SelectedCraftingPathPenItem.PenWidth;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsPenType(penType, penWidth);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Sends the color and current width together. No same-value check is made, so every call adds
    /// an undo step and increments the counter.
    /// </summary>
    public void OnCraftingPathStrokeColorChanged()
    {
        var stroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
        var strokeWidth = StrokeWidthInMm;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsStrokeColor(stroke, strokeWidth);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Turns stroke off for the selection. When stroke colors are mixed, it proceeds even if
    /// HasStrokeColor is false, so partly stroked selections are cleared.
    /// </summary>
    public void OnCraftingPathNoStrokeCommand()
    {
        //If the setting is already off do nothing
        if (HasMixedStrokeColors == false && HasStrokeColor == false)
        {
            return;
        }

        // The color passed to SetSelectedPathsStrokeColorOff is the fill color, or white when the
        // paths have no fill.
        var stroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(FillColor.ToHex());
        if (HasFillColor == false)
        {
            stroke = new CraftingDocumentNS.CraftingDocumentRGB
            {
                r = 255,
                g = 255,
                b = 255,
            };
        }

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsStrokeColorOff(stroke);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Applies StrokeWidthInMm. Without a stroke color it sends black, so the width call always
    /// carries a color.
    /// </summary>
    public void OnPathThicknessChanged()
    {
        var stroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
        if (HasStrokeColor == false)
        {
            stroke = new CraftingDocumentNS.CraftingDocumentRGB
            {
                r = 0,
                g = 0,
                b = 0,
            };
        }

        var strokeWidth = StrokeWidthInMm;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsStrokeWidth(strokeWidth, stroke);

        undoFn();

        SvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM();
        GetCraftingPathSettings();
    }

    /// <summary>
    /// The success check works like the rename's. If SetSelectedPathsStrokeCutLength returns false,
    /// the clone action runs and the undo step, counter and refresh are skipped.
    /// </summary>
    private void OnCraftingPathCutLengthChanged()
    {
        var strokeCutLength = StrokeCutLengthInMm;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        var (cloneAction, wasCloned) = CraftingDocument.CloneElementsBeforeMutation();
        if (!CraftingDocument.SetSelectedPathsStrokeCutLength(strokeCutLength))
        {
            cloneAction();
            return;
        }

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Same guarded sequence as the cut length, using SetSelectedPathsStrokeGapLength.
    /// </summary>
    private void OnCraftingPathGapLengthChanged()
    {
        var strokeGapLength = StrokeGapLengthInMm;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        var (cloneAction, wasCloned) = CraftingDocument.CloneElementsBeforeMutation();
        if (!CraftingDocument.SetSelectedPathsStrokeGapLength(strokeGapLength))
        {
            cloneAction();
            return;
        }

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Applies FillColor to every selected path with no same-value or mixed check.
    /// </summary>
    public void OnCraftingPathFillColorChanged()
    {
        var fill = CraftingDocumentNS.CraftingDocumentRGB.FromHex(FillColor.ToHex());

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsFillColor(fill);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    /// <summary>
    /// Removes fill. It returns early only when fills are not mixed and HasFillColor is false. The
    /// current stroke, or black when there is none, is sent with StrokeWidthInMm.
    /// </summary>
    public void OnCraftingPathNoFillCommand()
    {
        //If the setting is already off do nothing
        if (HasMixedFillColors == false && HasFillColor == false)
        {
            return;
        }

        var stroke = CraftingDocumentNS.CraftingDocumentRGB.FromHex(StrokeColor.ToHex());
        float strokeWidth = StrokeWidthInMm;
        if (HasStrokeColor == false)
        {
            stroke = new CraftingDocumentNS.CraftingDocumentRGB
            {
                r = 0,
                g = 0,
                b = 0,
            };
        }

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsFillColorOff(stroke, strokeWidth);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }
    
    /// <summary>
    /// Compares the dropdown choice only with GuideColor and never consults HasMixedGuideColors. If
    /// GuideColor already equals the choice, a mixed selection is not unified.
    /// </summary>
    private void OnCraftingPathGuideColorChanged()
    {
        if (SelectedCraftingPathColourItem.Key == GuideColor)
        {
            return;
        }

        var guideColor = SelectedCraftingPathColourItem.Key;

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsGuideColor(guideColor);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }
    
    /// <summary>
    /// Guarded like the cut and gap handlers. A false result from SetSelectedPathsStrokeOpacity
    /// runs the clone action and stops.
    /// </summary>
    private void OnCraftingPathGuideOpacityChanged()
    {
        var strokeOpacity = PathGuideOpacity;
        
        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        var (cloneAction, wasCloned) = CraftingDocument.CloneElementsBeforeMutation();
        if (!CraftingDocument.SetSelectedPathsStrokeOpacity(strokeOpacity))
        {
            cloneAction();
            return;
        }

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }
    
    [Obsolete]
    public void OnCraftingPathCutLengthDebounced()
    {
        _changeCraftingPathCutLengthCounter++;
        var target = _changeCraftingPathCutLengthCounter;
        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (target.Equals(_changeCraftingPathCutLengthCounter))
            {
                OnCraftingPathCutLengthChanged();
            }

            // Returning false stops Device.StartTimer from repeating, so each call schedules
            // exactly one check.
            return false;
        });
    }

    [Obsolete]
    public void OnCraftingPathGapLengthDebounced()
    {
        _changeCraftingPathGapLengthCounter++;
        var target = _changeCraftingPathGapLengthCounter;
        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (target.Equals(_changeCraftingPathGapLengthCounter))
            {
                OnCraftingPathGapLengthChanged();
            }

            return false;
        });
    }
    
    [Obsolete]
    public void OnCraftingPathGuideOpacityDebounced()
    {
        _changeCraftingPathGuideOpacityCounter++;
        var target = _changeCraftingPathGuideOpacityCounter;
        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (target.Equals(_changeCraftingPathGuideOpacityCounter))
            {
                OnCraftingPathGuideOpacityChanged();
            }

            return false;
        });
    }

    /// <summary>
    /// Applies MaterialColor to the selection through the standard undo, counter, save and refresh
    /// sequence.
    /// </summary>
    public void OnCraftingPathMaterialColorChanged()
    {
        var materialColor = CraftingDocumentNS.CraftingDocumentRGB.FromHex(MaterialColor.ToHex());

        var undoFn = CraftingDocument!.MakeAddPreUndoFunction();

        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.SetSelectedPathsMaterialColor(materialColor);

        undoFn();

        SvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();

        GetCraftingPathSettings();
    }

    private void StopPathThicknessChangedTimer()
    {
    }
    
    private void StartPathThicknessChangedTimer()
    {
        _ = _delayPathThicknessChangedTimer;
    }
    
    /// <summary>
    /// System.Timers events fire on a worker thread, so the handler moves to the main thread before
    /// touching bindable state or the document.
    /// </summary>
    private void PathThicknessChangedTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            StopPathThicknessChangedTimer();
            OnPathThicknessChanged();
        });
    }
    
    /// <summary>
    /// With withDelay false, the thickness is applied immediately through OnPathThicknessChanged.
    /// </summary>
    public void PathThicknessChanged(bool withDelay)
    {
        StopPathThicknessChangedTimer();
        
        if (withDelay == false)
        {
            OnPathThicknessChanged();
            return;
        }
        
        StartPathThicknessChangedTimer();
    }

    /// <summary>
    /// Maps a path type to its document conversion. Types with no case do nothing. CraftingDocument
    /// is used without a check, so it must be non-null.
    /// </summary>
    internal void SetCraftingPathElementProperties(CraftingDocumentNS.CraftingPathType newPathType)
    {
        switch (newPathType)
        {
            case CraftingDocumentNS.CraftingPathType.PRINT:
                CraftingDocument.ConvertSelectedPathsToPrint();
                break;
            
            case CraftingDocumentNS.CraftingPathType.PEN:
                // A new PEN conversion takes the first pen from the dropdown source. If that list
                // is empty, it falls back to key "" and width 1.
                var defaultPenType = CraftingPathPenItemSource.FirstOrDefault();
                var defaultPenkey = defaultPenType?.Key ?? "";
                var defaultPenWidth = defaultPenType?.PenWidth ?? 1f;

                CraftingDocument.ConvertSelectedPathsToPen(defaultPenkey, defaultPenWidth);
                break;
            
            case CraftingDocumentNS.CraftingPathType.CUT:
                CraftingDocument.ConvertSelectedPathsToCut();
                break;
            
            case CraftingDocumentNS.CraftingPathType.PERFORATED_CUT:
                CraftingDocument.ConvertSelectedPathsToPerforatedCut();
                break;
            
            case CraftingDocumentNS.CraftingPathType.SCORE:
                CraftingDocument.ConvertSelectedPathsToScore();
                break;
            
            case CraftingDocumentNS.CraftingPathType.ENGRAVE:
                CraftingDocument.ConvertSelectedPathsToEngrave();
                break;
            
            case CraftingDocumentNS.CraftingPathType.DEBOSS:
                CraftingDocument.ConvertSelectedPathsToDeboss();
                break;
            
            case CraftingDocumentNS.CraftingPathType.GUIDE:
                CraftingDocument.ConvertSelectedPathsToGuide();
                break;
        }
    }
    #endregion
}
