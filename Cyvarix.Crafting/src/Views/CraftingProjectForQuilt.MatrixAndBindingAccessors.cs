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
    static SKMatrix CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScale(SKMatrix drawMatrix, ref CurrentMatrixSizes sizes)
        {
            return CalculateMatrix(sizes.cw, sizes.ch, sizes.vm.CraftingMatWidthInMm, sizes.vm.CraftingMatHeightInMm, drawMatrix);
        }
        SKMatrix CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScale(SKMatrix drawMatrix, ref CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScaleArgs sizes)
        {
            return CalculateMatrix(sizes.canvasWidthInPixels, sizes.canvasHeightInPixels, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, drawMatrix);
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
			if (P != null)
				return ((P.HelpButtonBackgroundColor), true);
			return default;
		}
		static object Binding1source(CraftingProjectForQuiltViewModel P) => P;
static (Color? HelpButtonIconColor, bool IsNotNull) Binding2getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.HelpButtonIconColor), true);
			return default;
		}
		static object Binding2source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? ToggleHelpMode, bool IsNotNull) Binding3getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.ToggleHelpMode), true);
			return default;
		}
		static object Binding3source(CraftingProjectForQuiltViewModel P) => P;
static (string? MaterialCount, bool IsNotNull) Binding4getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.MaterialCount), true);
			return default;
		}
		static void Binding4setter(CraftingProjectForQuiltViewModel P, string? value)
		{
			if (P != null)
				P.MaterialCount = value;
		}
		static object Binding4source(CraftingProjectForQuiltViewModel P) => P;
static (ObservableCollection<CraftingProjectMaterialItem> ? Materials, bool IsNotNull) Binding5getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.Materials), true);
			return default;
		}
		static void Binding5setter(CraftingProjectForQuiltViewModel P, ObservableCollection<CraftingProjectMaterialItem>? value)
		{
			if (P != null)
				P.Materials = value;
		}

		static object Binding5source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? CollectionViewThreshold, bool IsNotNull) Binding6getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.CollectionViewThreshold), true);
			return default;
		}
		static object Binding6source(CraftingProjectForQuiltViewModel P) => P;
static (System.Collections.Generic.ICollection<Cyvarix.Crafting.Models.ToolbarItems>? ZoomToolbarItemSource, bool IsNotNull) Binding7getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.ZoomToolbarItemSource), true);
			return default;
		}
		static object Binding7source(CraftingProjectForQuiltViewModel P) => P;
static (string? Text, bool IsNotNull) Binding8getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			{
				var material = P.SelectedCraftingMaterial;
				if (material != null)
					return ((material.Text), true);
			}
			return default;
		}
		static void Binding8setter(CraftingProjectForQuiltViewModel P, string? value)
		{
			if (P != null)
			{
				var material = P.SelectedCraftingMaterial;
				if (material != null)
					material.Text = value;
			}
		}

		static object Binding8source(CraftingProjectForQuiltViewModel P) => P;

		static object Binding8materialSource(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return P!.SelectedCraftingMaterial;
			return default(CraftingMaterialItem);
		}
		static (IAsyncRelayCommand? ShowMaterialOption, bool IsNotNull) Binding9getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.ShowMaterialOption), true);
			return default;
		}
		static object Binding9source(CraftingProjectForQuiltViewModel P) => P;
static (bool CanFlipForReverseCutting, bool IsNotNull) Binding10getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CanFlipForReverseCutting), true);
			return default;
		}
		static void Binding10setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.CanFlipForReverseCutting = value;
		}

		static object Binding10source(CraftingProjectForQuiltViewModel P) => P;
static (bool FlipForReverseCutting, bool IsNotNull) Binding11getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.FlipForReverseCutting), true);
			return default;
		}
		static void Binding11setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.FlipForReverseCutting = value;
		}

		static object Binding11source(CraftingProjectForQuiltViewModel P) => P;
static (bool FlipForReverseCuttingAutomaticallyEnabled, bool IsNotNull) Binding12getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.FlipForReverseCuttingAutomaticallyEnabled), true);
			return default;
		}
		static void Binding12setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.FlipForReverseCuttingAutomaticallyEnabled = value;
		}

		static object Binding12source(CraftingProjectForQuiltViewModel P) => P;
  static (string? DisplayName, bool IsNotNull) Binding13getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			{
				var machine = 
		P.SelectedCraftingMachine; if (machine != null)
					return ((machine.DisplayName), true);
			}
			return default;
		}
		static object Binding13source(CraftingProjectForQuiltViewModel P) => P;
static object Binding14source(CraftingProjectForQuiltViewModel P) => 
		P.SelectedCraftingMachine;
		static (System.Collections.Generic.ICollection<CraftingMachinesItem>? CraftingMachineItems, bool IsNotNull) Binding15getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.CraftingMachineItems), true);
			return default;
		}
		static object Binding15source(CraftingProjectForQuiltViewModel P) => P;
static (Cyvarix.Crafting.Services.CraftingMachinesItem? SelectedCraftingMachine, bool IsNotNull) Binding16getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.SelectedCraftingMachine), true);
			return default;
		}
		static object Binding16source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? SelectedCraftingMachineChanged, bool IsNotNull) Binding17getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
				return ((P.SelectedCraftingMachineChanged), true);
			return default;
		}
		static object Binding17source(CraftingProjectForQuiltViewModel P) => P;
static (bool CraftingMachinesListIsEmpty, bool IsNotNull) Binding18getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CraftingMachinesListIsEmpty), true);
			return default;
		}
		static object Binding18source(CraftingProjectForQuiltViewModel P) => P;
static (bool CraftingMachinesListIsEmpty, bool IsNotNull) Binding19getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CraftingMachinesListIsEmpty), true);
			return default;
		}
		static object Binding19source(CraftingProjectForQuiltViewModel P) => P;
static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand? ConnectionSetupButton, bool IsNotNull) Binding20getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.ConnectionSetupButton), true);
			return default;
		}
		static object Binding20source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? CuttingMachineButton, bool IsNotNull) Binding21getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CuttingMachineButton), true);
			return default;
		}
		static object Binding21source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? CloseCraftingProject, bool IsNotNull) Binding22getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CloseCraftingProject), true);
			return default;
		}
		static object Binding22source(CraftingProjectForQuiltViewModel P) => P;
static (bool CanPerformCut, bool IsNotNull) Binding23getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CanPerformCut), true);
			return default;
		}
		static object Binding23source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? SendToCutter, bool IsNotNull) Binding24getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.SendToCutter), true);
			return default;
		}
		static object Binding24source(CraftingProjectForQuiltViewModel P) => P;
static (bool CanPerformCut, bool IsNotNull) Binding25getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.CanPerformCut), true);
			return default;
		}
		static object Binding25source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? SendToCutter, bool IsNotNull) Binding26getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.SendToCutter), true);
			return default;
		}
		static object Binding26source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInHelpMode, bool IsNotNull) Binding27getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.IsInHelpMode), true);
			return default;
		}
		static void Binding27setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.IsInHelpMode = value;
		}

		static object Binding27source(CraftingProjectForQuiltViewModel P) => P;
static (ICommand? HelpCommand, bool IsNotNull) Binding28getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.HelpCommand), true);
			return default;
		}
		static object Binding28source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInProgress, bool IsNotNull) Binding29getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.IsInProgress), true);
			return default;
		}
		static void Binding29setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.IsInProgress = value;
		}

		static object Binding29source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInProgress, bool IsNotNull) Binding30getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.IsInProgress), true);
			return default;
		}
		static void Binding30setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.IsInProgress = value;
		}

		static object Binding30source(CraftingProjectForQuiltViewModel P) => P;
static (bool IsInProgress, bool IsNotNull) Binding31getter(CraftingProjectForQuiltViewModel P)
		{
			if (P != null)
			  return ((P.IsInProgress), true);
			return default;
		}
		static void Binding31setter(CraftingProjectForQuiltViewModel P, bool value)
		{
			if (P != null)
			  P.IsInProgress = value;
		}

		static object Binding31source(CraftingProjectForQuiltViewModel P) => P;
}

public partial class CraftingProjectForQuilt
{
    // The values the matrix helpers above take by reference.
    private struct CurrentMatrixSizes { public double cw, ch; public CraftingProjectForQuiltViewModel vm; }
    private struct CalculateCurrentMatrixCorrectedForQuiltRotationTranslationAndScaleArgs { public double canvasWidthInPixels, canvasHeightInPixels; }
}
