using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.PrepareProject;
using MetadataExtractor;
using quasaBex.SewingAssistant.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
#if WINDOWS
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
#endif
using Newtonsoft.Json;
using SkiaSharp;
#if WINDOWS
using WinRT.Interop;
using Microsoft.UI.Windowing;
#endif
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

#if WINDOWS
using Microsoft.Maui.Platform;
#endif
#if ANDROID
using Android.OS;
using View = Microsoft.Maui.Controls.View;
using Android.Hardware.Lights;
using quasaBex.App.Shared.Android.Platforms.Camera;
#endif

#if IOS
using Microsoft.Maui.Graphics.Platform;
using quasaBex.App.Shared.iOS.Platforms.Camera;
#endif

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : ITouchCanvasViewHandlerDelegate
{
    static SKMatrix CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScale(SKMatrix drawMatrix, ref InitCurrentMatrices a)
        {
            return CalculateMatrix(a.cw, a.ch, a.vm.CraftingMatWidthInMm, a.vm.CraftingMatHeightInMm, drawMatrix);
        }
        SKMatrix CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScale(SKMatrix drawMatrix, ref CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScaleArgs a)
        {
            return CalculateMatrix(a.canvasWidthInPixels, a.canvasHeightInPixels, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, drawMatrix);
        }

        internal static (float minXBorder, float minYBorder, float maxXBorder, float maxYBorder) RectForView(View view)
        {
            float minXMatBorder = (float)view.X;
            float minYMatBorder = (float)view.Y;
            float maxXMatBorder = (float)(view.X + view.Width);
            float maxYMatBorder = (float)(view.Y + view.Height);

            return (minXMatBorder, minYMatBorder, maxXMatBorder, maxYMatBorder);
        }
static (Color? HelpButtonBackgroundColor, bool IsNotNull) Binding1getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.HelpButtonBackgroundColor), true);
			return default;
		}
		static object Binding1source(CraftingProjectForQuiltViewModel P) => P;
static (Color? HelpButtonIconColor, bool IsNotNull) Binding2getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.HelpButtonIconColor), true);
			return default;
		}
		static object Binding2source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? ToggleHelpMode, bool IsNotNull) Binding3getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.ToggleHelpMode), true);
			return default;
		}
		static object Binding3source(CraftingProjectForQuiltViewModel P) => P;
static (string? MaterialCount, bool IsNotNull) Binding4getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.MaterialCount), true);
			return default;
		}
		static void Binding4setter(CraftingProjectForQuiltViewModel P, string? value)
		{
			var result1 = P;
			if (P != null)
				result1.MaterialCount = value;
		}
		static object Binding4source(CraftingProjectForQuiltViewModel P) => P;
static (ObservableCollection<CraftingProjectMaterialItem> ? Materials, bool IsNotNull) Binding5getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.Materials), true);
			return default;
		}
		static void Binding5setter(CraftingProjectForQuiltViewModel P, ObservableCollection<CraftingProjectMaterialItem>? value)
		{
			var result1 = P;
			if (P != null)
				result1.Materials = value;
		}

		static object Binding5source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? CollectionViewThreshold, bool IsNotNull) Binding6getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.CollectionViewThreshold), true);
			return default;
		}
		static object Binding6source(CraftingProjectForQuiltViewModel P) => P;
static (System.Collections.Generic.ICollection<Cyvarix.Crafting.Models.ToolbarItems>? ZoomToolbarItemSource, bool IsNotNull) Binding7getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return ((result1.ZoomToolbarItemSource), true);
			return default;
		}
		static object Binding7source(CraftingProjectForQuiltViewModel P) => P;
static (string? Text, bool IsNotNull) Binding8getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
			{
				var result2 = result1.SelectedCraftingMaterial;
				if (result2 != null)
					return ((result2.Text), true);
			}
			return default;
		}
		static void Binding8setter(CraftingProjectForQuiltViewModel P, string? value)
		{
			var result1 = P;
			if (P != null)
			{
				var result2 = result1.SelectedCraftingMaterial;
				if (result2 != null)
					result2.Text = value;
			}
		}

		static object Binding8source(CraftingProjectForQuiltViewModel P) => P;

		static object Binding8materialSource(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
				return result1!.SelectedCraftingMaterial;
			return default(CraftingMaterialItem);
		}
		static (IAsyncRelayCommand? ShowMaterialOption, bool IsNotNull) Binding9getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
			  return ((result1.ShowMaterialOption), true);
			return default;
		}
		static object Binding9source(CraftingProjectForQuiltViewModel P) => P;
static (bool CanFlipForReverseCutting, bool IsNotNull) Binding10getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
			  return ((result1.CanFlipForReverseCutting), true);
			return default;
		}
		static void Binding10setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.CanFlipForReverseCutting = value;
		}

		static object Binding10source(CraftingProjectForQuiltViewModel P) => P;
static (bool FlipForReverseCutting, bool IsNotNull) Binding11getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
			  return ((result1.FlipForReverseCutting), true);
			return default;
		}
		static void Binding11setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.FlipForReverseCutting = value;
		}

		static object Binding11source(CraftingProjectForQuiltViewModel P) => P;
static (bool FlipForReverseCuttingAutomaticallyEnabled, bool IsNotNull) Binding12getter(CraftingProjectForQuiltViewModel P)
		{
			var result1 = P;
			if (P != null)
			  return ((result1.FlipForReverseCuttingAutomaticallyEnabled), true);
			return default;
		}
		static void Binding12setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.FlipForReverseCuttingAutomaticallyEnabled = value;
		}

		static object Binding12source(CraftingProjectForQuiltViewModel P) => P;
  static (string? DisplayName, bool IsNotNull) Binding13getter(CraftingProjectForQuiltViewModel P1D0)
		{
			var result1 = P1D0;
			if (P1D0 != null)
			{
				var result2 = 
		result1.SelectedCraftingMachine; if (result2 != null)
					return ((result2.DisplayName), true);
			}
			return default;
		}
		static object Binding13source(CraftingProjectForQuiltViewModel P) => P;
static object Binding14source(CraftingProjectForQuiltViewModel P) => 
		P.SelectedCraftingMachine;
		static (System.Collections.Generic.ICollection<CraftingMachinesItem>? CraftingMachineItems, bool IsNotNull) Binding15getter(CraftingProjectForQuiltViewModel P1F0)
		{
			var result1 = P1F0;
			if (P1F0 != null)
				return ((result1.CraftingMachineItems), true);
			return default;
		}
		static object Binding15source(CraftingProjectForQuiltViewModel P) => P;
static (Cyvarix.Crafting.Services.CraftingMachinesItem? SelectedCraftingMachine, bool IsNotNull) Binding16getter(CraftingProjectForQuiltViewModel P1H0)
		{
			var result1 = P1H0;
			if (P1H0 != null)
				return ((result1.SelectedCraftingMachine), true);
			return default;
		}
		static object Binding16source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? SelectedCraftingMachineChanged, bool IsNotNull) Binding17getter(CraftingProjectForQuiltViewModel P1J0)
		{
			var result1 = P1J0;
			if (P1J0 != null)
				return ((result1.SelectedCraftingMachineChanged), true);
			return default;
		}
		static object Binding17source(CraftingProjectForQuiltViewModel P) => P;
static (bool CraftingMachinesListIsEmpty, bool IsNotNull) Binding18getter(CraftingProjectForQuiltViewModel P1L0)
		{
			var result1 = P1L0;
			if (P1L0 != null)
			  return ((result1.CraftingMachinesListIsEmpty), true);
			return default;
		}
		static object Binding18source(CraftingProjectForQuiltViewModel P) => P;
static (bool CraftingMachinesListIsEmpty, bool IsNotNull) Binding19getter(CraftingProjectForQuiltViewModel P1N0)
		{
			var result1 = P1N0;
			if (P1N0 != null)
			  return ((result1.CraftingMachinesListIsEmpty), true);
			return default;
		}
		static object Binding19source(CraftingProjectForQuiltViewModel P) => P;
static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand? ConnectionSetupButton, bool IsNotNull) Binding20getter(CraftingProjectForQuiltViewModel P1P0)
		{
			var result1 = P1P0;
			if (P1P0 != null)
			  return ((result1.ConnectionSetupButton), true);
			return default;
		}
		static object Binding20source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? CuttingMachineButton, bool IsNotNull) Binding21getter(CraftingProjectForQuiltViewModel P1R0)
		{
			var result1 = P1R0;
			if (P1R0 != null)
			  return ((result1.CuttingMachineButton), true);
			return default;
		}
		static object Binding21source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? CloseCraftingProject, bool IsNotNull) Binding22getter(CraftingProjectForQuiltViewModel P1T0)
		{
			var result1 = P1T0;
			if (P1T0 != null)
			  return ((result1.CloseCraftingProject), true);
			return default;
		}
		static object Binding22source(CraftingProjectForQuiltViewModel P) => P;
static (bool CanPerformCut, bool IsNotNull) Binding23getter(CraftingProjectForQuiltViewModel P1V0)
		{
			var result1 = P1V0;
			if (P1V0 != null)
			  return ((result1.CanPerformCut), true);
			return default;
		}
		static object Binding23source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? SendToCutter, bool IsNotNull) Binding24getter(CraftingProjectForQuiltViewModel P1X0)
		{
			var result1 = P1X0;
			if (P1X0 != null)
			  return ((result1.SendToCutter), true);
			return default;
		}
		static object Binding24source(CraftingProjectForQuiltViewModel P) => P;
static (bool CanPerformCut, bool IsNotNull) Binding25getter(CraftingProjectForQuiltViewModel P1Z0)
		{
			var result1 = P1Z0;
			if (P1Z0 != null)
			  return ((result1.CanPerformCut), true);
			return default;
		}
		static object Binding25source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? SendToCutter, bool IsNotNull) Binding26getter(CraftingProjectForQuiltViewModel P110)
		{
			var result1 = P110;
			if (P110 != null)
			  return ((result1.SendToCutter), true);
			return default;
		}
		static object Binding26source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInHelpMode, bool IsNotNull) Binding27getter(CraftingProjectForQuiltViewModel P112)
		{
			var result1 = P112;
			if (P112 != null)
			  return ((result1.IsInHelpMode), true);
			return default;
		}
		static void Binding27setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.IsInHelpMode = value;
		}

		static object Binding27source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? HelpCommand, bool IsNotNull) Binding28getter(CraftingProjectForQuiltViewModel P114)
		{
			var result1 = P114;
			if (P114 != null)
			  return ((result1.HelpCommand), true);
			return default;
		}
		static object Binding28source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInProgress, bool IsNotNull) Binding29getter(CraftingProjectForQuiltViewModel P116)
		{
			var result1 = P116;
			if (P116 != null)
			  return ((result1.IsInProgress), true);
			return default;
		}
		static void Binding29setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.IsInProgress = value;
		}

		static object Binding29source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInProgress, bool IsNotNull) Binding30getter(CraftingProjectForQuiltViewModel P118)
		{
			var result1 = P118;
			if (P118 != null)
			  return ((result1.IsInProgress), true);
			return default;
		}
		static void Binding30setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.IsInProgress = value;
		}

		static object Binding30source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInProgress, bool IsNotNull) Binding31getter(CraftingProjectForQuiltViewModel P11A)
		{
			var result1 = P11A;
			if (P11A != null)
			  return ((result1.IsInProgress), true);
			return default;
		}
		static void Binding31setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			var result1 = P;
			if (P != null)
			  result1.IsInProgress = value;
		}

		static object Binding31source(CraftingProjectForQuiltViewModel P) => P;
}

public partial class CraftingProjectForQuilt
{
    // The values the matrix helpers above take by reference.
    private struct InitCurrentMatrices { public double cw, ch; public CraftingProjectForQuiltViewModel vm; }
    private struct CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScaleArgs { public double canvasWidthInPixels, canvasHeightInPixels; }
}
