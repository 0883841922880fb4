/*
 * Maps document geometry onto the canvas view, and hands view-model values to the page through
 * small static accessors. The matrix helpers all feed the five-argument CalculateMatrix overload
 * with a canvas size in pixels and the mat's width and height in millimetres from the view model.
 * GetAdjustedMatrixForScreenCoordinates first converts the view's size to pixels with the display
 * density. The accessors come in groups per bound value: a getter returning the value with a found
 * flag, for some values a setter, an owner method returning the view model, and for nested values
 * a method returning the intermediate object. A null view model, or a null selected mat, material
 * or size, gives found = false from a getter and makes a setter do nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.PrepareProject;
using Color = Microsoft.Maui.Graphics.Color;

namespace Cyvarix.Crafting.Views
{
    public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
    {
        /// <summary>
        /// Static form for callers that have a view model but not the page instance. The mat
        /// dimensions come from the passed view model, not from _viewModel. Arguments are reordered
        /// for the five-argument overload, which takes canvas size first, then mat width and height
        /// in millimetres, then the draw matrix.
        /// </summary>
        private static SKMatrix CalculateMatrix(SKMatrix drawMatrix, float canvasWidth, float canvasHeight, CraftingProjectViewModel viewModel)
        {
            return CalculateMatrix(canvasWidth, canvasHeight, viewModel.CraftingMatWidthInMm, viewModel.CraftingMatHeightInMm, drawMatrix);
        }
        /// <summary>
        /// Instance form that reads the mat size from _viewModel. The canvas size must already be
        /// in pixels, as GetAdjustedMatrixForScreenCoordinates supplies it.
        /// </summary>
        private SKMatrix CalculateMatrix(SKMatrix drawMatrix, float canvasWidthInPixels, float canvasHeightInPixels)
        {
            return CalculateMatrix(canvasWidthInPixels, canvasHeightInPixels, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, drawMatrix);
        }
        /// <summary>
        /// The matrix from document to canvas pixels for a draw matrix: the draw matrix followed by the
        /// fitting of the mat onto the canvas view.
        /// </summary>
        private SKMatrix GetAdjustedMatrixForScreenCoordinates(SKMatrix drawMatrix)
        {
            // The view's Width and Height are in device-independent units while the fitting works
            // in pixels, so both are scaled by density. A 400-unit-wide view at density 2.5 passes
            // on a canvas width of 1000 pixels.
            double density = DeviceDisplay.MainDisplayInfo.Density;
            // PostConcat applies drawMatrix first and the fitting matrix second, so a point goes
            // from document space through the draw transform and then onto the pixel canvas.
            // drawMatrix is also handed to CalculateMatrix, so the fitting may itself depend on
            // it.
            return drawMatrix.PostConcat(CalculateMatrix(drawMatrix, (float)(canvasView.Width * density), (float)(canvasView.Height * density), _viewModel));
        }

        /// <summary>
        /// Returns the view's rectangle as edges, in the same units and parent-relative space as
        /// MAUI's X, Y, Width and Height. For X = 10 and Width = 100 the horizontal edges run from
        /// 10 to 110. Before layout MAUI reports Width and Height as -1, so right and bottom then
        /// sit one unit before left and top.
        /// </summary>
        internal static (float left, float top, float right, float bottom) GetViewBounds(Microsoft.Maui.Controls.View view)
        {
            var left = (float)view.X;
            var top = (float)view.Y;
            var right = (float)(view.X + view.Width);
            var bottom = (float)(view.Y + view.Height);

            return (left, top, right, bottom);
        }
        /// <summary>
        /// Shape shared by the getters below: the tuple carries the value and true when it could be
        /// read, and default otherwise. For this colour the default is (null, false), since the
        /// MAUI Color is a class.
        /// </summary>
        private static (Color value, bool found) GetHelpButtonBackgroundColor(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.HelpButtonBackgroundColor, true);
            }
            // A default tuple has found = false, so callers must test the flag rather than the
            // value.
            return default;
        }
        /// <summary>
        /// Owner accessor: returns the object whose property the getter reads, here the view model
        /// itself, which is null when the view model is null.
        /// </summary>
        private static object GetHelpButtonBackgroundColorOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Same shape as GetHelpButtonBackgroundColor, but reads the icon colour.
        /// </summary>
        private static (Color value, bool found) GetHelpButtonIconColor(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.HelpButtonIconColor, true);
            }
            return default;
        }
        private static object GetHelpButtonIconColorOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Hands out the command object itself and never executes it. A missing view model gives
        /// (null, false).
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetToggleHelpMode(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ToggleHelpMode, true);
            }
            return default;
        }
        private static object GetToggleHelpModeOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// MaterialCount is a string, so (null, true) means the view model exists but holds no
        /// text, which differs from (null, false) for a missing view model.
        /// </summary>
        private static (string value, bool found) GetMaterialCount(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.MaterialCount, true);
            }
            return default;
        }
        private static object GetMaterialCountOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the view model's current collection reference; with no view model the result is
        /// (null, false).
        /// </summary>
        private static (ObservableCollection<CraftingProjectMaterialItem> value, bool found) GetMaterials(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.Materials, true);
            }
            return default;
        }
        /// <summary>
        /// Replaces the whole collection reference on the view model rather than editing its items.
        /// With a null view model the value is dropped without any signal.
        /// </summary>
        private static void SetMaterials(CraftingProjectViewModel viewModel, ObservableCollection<CraftingProjectMaterialItem> value)
        {
            if (viewModel != null)
            {
                viewModel.Materials = value;
            }
        }
        private static object GetMaterialsOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns ZoomToolbarItemSource typed as ICollection&lt;ToolbarItems&gt;. This value has
        /// no setter here, so it can only be read through these accessors.
        /// </summary>
        private static (ICollection<ToolbarItems> value, bool found) GetZoomToolbarItemSource(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ZoomToolbarItemSource, true);
            }
            return default;
        }
        private static object GetZoomToolbarItemSourceOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// First of five accessors, numbered 1 to 5, with identical bodies that all read
        /// IsCaptureMatGuideNotAvailable. The default is (false, false), so a false value only
        /// counts when found is true.
        /// </summary>
        private static (bool value, bool found) GetIsCaptureMatGuideNotAvailable1(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.IsCaptureMatGuideNotAvailable, true);
            }
            return default;
        }
        private static object GetIsCaptureMatGuideNotAvailableOwner1(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Two-step path: the view model, then SelectedCraftingMat. Found is true only when both
        /// are non-null, so a selected mat whose MatIcon is null returns (null, true).
        /// </summary>
        private static (string value, bool found) GetSelectedMatIcon(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                var mat = viewModel.SelectedCraftingMat;
                if (mat != null)
                {
                    return (mat.MatIcon, true);
                }
            }
            return default;
        }
        /// <summary>
        /// Writes to the selected mat object, not to the view model. When no mat is selected the
        /// assignment is skipped and the caller is not told.
        /// </summary>
        private static void SetSelectedMatIcon(CraftingProjectViewModel viewModel, string value)
        {
            if (viewModel != null)
            {
                var mat = viewModel.SelectedCraftingMat;
                if (mat != null)
                {
                    mat.MatIcon = value;
                }
            }
        }
        /// <summary>
        /// Returns the view model, not the mat, even though the value itself lives on
        /// SelectedCraftingMat.
        /// </summary>
        private static object GetSelectedMatIconOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the intermediate mat object that holds MatIcon. It dereferences viewModel
        /// without a check, so it expects a non-null view model; null throws NullReferenceException
        /// instead of returning null.
        /// </summary>
        private static object GetSelectedMatIconMat(CraftingProjectViewModel viewModel)
        {
            return viewModel.SelectedCraftingMat;
        }
        /// <summary>
        /// Same path through SelectedCraftingMat as the icon accessors, but for the mat's Text.
        /// </summary>
        private static (string value, bool found) GetSelectedMatText(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                var mat = viewModel.SelectedCraftingMat;
                if (mat != null)
                {
                    return (mat.Text, true);
                }
            }
            return default;
        }
        /// <summary>
        /// The write lands on the currently selected mat. If the selection changes afterwards, the
        /// new mat does not receive this text.
        /// </summary>
        private static void SetSelectedMatText(CraftingProjectViewModel viewModel, string value)
        {
            if (viewModel != null)
            {
                var mat = viewModel.SelectedCraftingMat;
                if (mat != null)
                {
                    mat.Text = value;
                }
            }
        }
        private static object GetSelectedMatTextOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Like GetSelectedMatIconMat, this needs a non-null view model, while the mat it returns
        /// may be null.
        /// </summary>
        private static object GetSelectedMatTextMat(CraftingProjectViewModel viewModel)
        {
            return viewModel.SelectedCraftingMat;
        }
        /// <summary>
        /// Returns an IAsyncRelayCommand from CommunityToolkit.Mvvm. This accessor only hands the
        /// command out; running it is up to the caller.
        /// </summary>
        private static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand value, bool found) GetShowMatOptions(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ShowMatOptions, true);
            }
            return default;
        }
        private static object GetShowMatOptionsOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Path runs through SelectedCraftingMaterial instead of the mat. Found is false when no
        /// material is selected.
        /// </summary>
        private static (string value, bool found) GetSelectedMaterialText(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                var material = viewModel.SelectedCraftingMaterial;
                if (material != null)
                {
                    return (material.Text, true);
                }
            }
            return default;
        }
        /// <summary>
        /// Writes Text on the selected material. The write is skipped when the view model or the
        /// material is null.
        /// </summary>
        private static void SetSelectedMaterialText(CraftingProjectViewModel viewModel, string value)
        {
            if (viewModel != null)
            {
                var material = viewModel.SelectedCraftingMaterial;
                if (material != null)
                {
                    material.Text = value;
                }
            }
        }
        private static object GetSelectedMaterialTextOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the selected material for the Text path. A null view model throws here rather
        /// than yielding null.
        /// </summary>
        private static object GetSelectedMaterialTextMaterial(CraftingProjectViewModel viewModel)
        {
            return viewModel.SelectedCraftingMaterial;
        }
        /// <summary>
        /// Another CommunityToolkit async command, returned as (null, false) when there is no view
        /// model.
        /// </summary>
        private static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand value, bool found) GetShowMaterialOption(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ShowMaterialOption, true);
            }
            return default;
        }
        private static object GetShowMaterialOptionOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Second copy: for the same view model it returns exactly what
        /// GetIsCaptureMatGuideNotAvailable1 returns.
        /// </summary>
        private static (bool value, bool found) GetIsCaptureMatGuideNotAvailable2(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.IsCaptureMatGuideNotAvailable, true);
            }
            return default;
        }
        private static object GetIsCaptureMatGuideNotAvailableOwner2(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Path runs through SelectedMaterialSize. Found is false when no size is selected, even if
        /// the view model is present.
        /// </summary>
        private static (string value, bool found) GetSelectedMaterialSizeText(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                var size = viewModel.SelectedMaterialSize;
                if (size != null)
                {
                    return (size.Text, true);
                }
            }
            return default;
        }
        /// <summary>
        /// Writes Text on the selected size object. With no size selected the value is discarded.
        /// </summary>
        private static void SetSelectedMaterialSizeText(CraftingProjectViewModel viewModel, string value)
        {
            if (viewModel != null)
            {
                var size = viewModel.SelectedMaterialSize;
                if (size != null)
                {
                    size.Text = value;
                }
            }
        }
        private static object GetSelectedMaterialSizeTextOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Intermediate accessor for the size path, with the same requirement of a non-null
        /// viewModel.
        /// </summary>
        private static object GetSelectedMaterialSizeTextSize(CraftingProjectViewModel viewModel)
        {
            return viewModel.SelectedMaterialSize;
        }
        private static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand value, bool found) GetShowMaterialSizeOption(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ShowMaterialSizeOption, true);
            }
            return default;
        }
        private static object GetShowMaterialSizeOptionOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Third copy of the IsCaptureMatGuideNotAvailable getter, with the same result as the
        /// others.
        /// </summary>
        private static (bool value, bool found) GetIsCaptureMatGuideNotAvailable3(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.IsCaptureMatGuideNotAvailable, true);
            }
            return default;
        }
        private static object GetIsCaptureMatGuideNotAvailableOwner3(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// CanFlipForReverseCutting and FlipForReverseCutting each get their own getter and setter.
        /// Nothing here keeps the two flags consistent: each setter assigns only its own property.
        /// </summary>
        private static (bool value, bool found) GetCanFlipForReverseCutting(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.CanFlipForReverseCutting, true);
            }
            return default;
        }
        private static void SetCanFlipForReverseCutting(CraftingProjectViewModel viewModel, bool value)
        {
            if (viewModel != null)
            {
                viewModel.CanFlipForReverseCutting = value;
            }
        }
        private static object GetCanFlipForReverseCuttingOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        private static (bool value, bool found) GetFlipForReverseCutting(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.FlipForReverseCutting, true);
            }
            return default;
        }
        private static void SetFlipForReverseCutting(CraftingProjectViewModel viewModel, bool value)
        {
            if (viewModel != null)
            {
                viewModel.FlipForReverseCutting = value;
            }
        }
        private static object GetFlipForReverseCuttingOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// A third flag of the reverse-cutting group, also read and written on its own. The default
        /// tuple reads as (false, false).
        /// </summary>
        private static (bool value, bool found) GetFlipForReverseCuttingAutomaticallyEnabled(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.FlipForReverseCuttingAutomaticallyEnabled, true);
            }
            return default;
        }
        private static void SetFlipForReverseCuttingAutomaticallyEnabled(CraftingProjectViewModel viewModel, bool value)
        {
            if (viewModel != null)
            {
                viewModel.FlipForReverseCuttingAutomaticallyEnabled = value;
            }
        }
        private static object GetFlipForReverseCuttingAutomaticallyEnabledOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Fourth copy of the IsCaptureMatGuideNotAvailable getter.
        /// </summary>
        private static (bool value, bool found) GetIsCaptureMatGuideNotAvailable4(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.IsCaptureMatGuideNotAvailable, true);
            }
            return default;
        }
        private static object GetIsCaptureMatGuideNotAvailableOwner4(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// ArrangeCutPieces is an int, read and written by three accessor sets numbered 1 to 3 with
        /// identical bodies. The default is (0, false), so a real 0 is told apart only by found.
        /// </summary>
        private static (int value, bool found) GetArrangeCutPieces1(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ArrangeCutPieces, true);
            }
            return default;
        }
        /// <summary>
        /// Passes the int on unchanged; no range check happens here, so any int the caller supplies
        /// reaches the view model.
        /// </summary>
        private static void SetArrangeCutPieces1(CraftingProjectViewModel viewModel, int value)
        {
            if (viewModel != null)
            {
                viewModel.ArrangeCutPieces = value;
            }
        }
        private static object GetArrangeCutPiecesOwner1(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the ToggleMoveToTop command object without invoking it.
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetToggleMoveToTop(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ToggleMoveToTop, true);
            }
            return default;
        }
        private static object GetToggleMoveToTopOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Fifth copy of the IsCaptureMatGuideNotAvailable getter.
        /// </summary>
        private static (bool value, bool found) GetIsCaptureMatGuideNotAvailable5(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.IsCaptureMatGuideNotAvailable, true);
            }
            return default;
        }
        private static object GetIsCaptureMatGuideNotAvailableOwner5(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Second ArrangeCutPieces set; it reads the same property as set 1, so all copies always
        /// agree.
        /// </summary>
        private static (int value, bool found) GetArrangeCutPieces2(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ArrangeCutPieces, true);
            }
            return default;
        }
        /// <summary>
        /// Writing through any of the three numbered setters changes the single ArrangeCutPieces
        /// value that all three getters read.
        /// </summary>
        private static void SetArrangeCutPieces2(CraftingProjectViewModel viewModel, int value)
        {
            if (viewModel != null)
            {
                viewModel.ArrangeCutPieces = value;
            }
        }
        private static object GetArrangeCutPiecesOwner2(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// CutPiecesCommand is read by two getters, numbered 1 and 2, with identical bodies.
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetCutPiecesCommand1(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.CutPiecesCommand, true);
            }
            return default;
        }
        private static object GetCutPiecesCommandOwner1(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Third ArrangeCutPieces set, identical to the first two.
        /// </summary>
        private static (int value, bool found) GetArrangeCutPieces3(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.ArrangeCutPieces, true);
            }
            return default;
        }
        private static void SetArrangeCutPieces3(CraftingProjectViewModel viewModel, int value)
        {
            if (viewModel != null)
            {
                viewModel.ArrangeCutPieces = value;
            }
        }
        private static object GetArrangeCutPiecesOwner3(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        private static (System.Windows.Input.ICommand value, bool found) GetCutPiecesCommand2(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.CutPiecesCommand, true);
            }
            return default;
        }
        private static object GetCutPiecesCommandOwner2(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// CanPrint has a setter as well as a getter, so the flag can be written back to the view
        /// model through these accessors, not only read.
        /// </summary>
        private static (bool value, bool found) GetCanPrint(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.CanPrint, true);
            }
            return default;
        }
        private static void SetCanPrint(CraftingProjectViewModel viewModel, bool value)
        {
            if (viewModel != null)
            {
                viewModel.CanPrint = value;
            }
        }
        private static object GetCanPrintOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the PrintCmd command object. Whether it may run is not checked here against
        /// CanPrint.
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetPrintCmd(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.PrintCmd, true);
            }
            return default;
        }
        private static object GetPrintCmdOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the CloseCraftingProject command, or (null, false) without a view model.
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetCloseCraftingProject(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.CloseCraftingProject, true);
            }
            return default;
        }
        private static object GetCloseCraftingProjectOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// CanSendToCutter is a readable and writable flag, like CanPrint.
        /// </summary>
        private static (bool value, bool found) GetCanSendToCutter(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.CanSendToCutter, true);
            }
            return default;
        }
        private static void SetCanSendToCutter(CraftingProjectViewModel viewModel, bool value)
        {
            if (viewModel != null)
            {
                viewModel.CanSendToCutter = value;
            }
        }
        private static object GetCanSendToCutterOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns the SendToCutter command object without running it.
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetSendToCutter(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.SendToCutter, true);
            }
            return default;
        }
        private static object GetSendToCutterOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// IsInHelpMode can be written directly here. ToggleHelpMode and HelpCommand are separate
        /// command accessors that do not touch this flag themselves.
        /// </summary>
        private static (bool value, bool found) GetIsInHelpMode(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.IsInHelpMode, true);
            }
            return default;
        }
        private static void SetIsInHelpMode(CraftingProjectViewModel viewModel, bool value)
        {
            if (viewModel != null)
            {
                viewModel.IsInHelpMode = value;
            }
        }
        private static object GetIsInHelpModeOwner(CraftingProjectViewModel viewModel)
        {
            return viewModel;
        }
        /// <summary>
        /// Returns HelpCommand with found = true whenever a view model exists, even if the command
        /// itself is null.
        /// </summary>
        private static (System.Windows.Input.ICommand value, bool found) GetHelpCommand(CraftingProjectViewModel viewModel)
        {
            if (viewModel != null)
            {
                return (viewModel.HelpCommand, true);
            }
            return default;
        }
    }
}
