using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using quasaBex.Crafting;
using quasaBex.Crafting.ExtensionMethods;
using Newtonsoft.Json;
using SkiaSharp;
using System.Text.Json;
using HAL.Core;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Win32;
using quasaBex.Crafting.Core.DataModel;
using Cyvarix.Crafting.Extensions;
using Colors = Microsoft.Maui.Graphics.Colors;
using Cyvarix.Crafting.Core;
using Microsoft.Maui.Platform;
using quasaBex.Crafting.GalleryObject;
using quasaBex.Crafting.Extensions;
using quasaBex.Crafting.Settings;
using SkiaSharp.Views.Maui;
using System.Text.Json.Nodes;
using Cyvarix.Crafting.Views.Modals.Moppups.CraftingMachineCanvasPagePopups;
using Cyvarix.Crafting.Enums;
using Cyvarix.Crafting.Features;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.Crafting.IO;
using quasaBex.Crafting.Library;
using Mopups.Pages;
using Mopups.Services;
using quasaBex.Crafting.Library.ArtObject;
using System.Runtime.CompilerServices;
using Cyvarix.Crafting.Views.Effects;
using Color = Microsoft.Maui.Graphics.Color;
using Cyvarix.Crafting.Utils;
using Cyvarix.Crafting.Services;
using CommunityToolkit.Mvvm.Input;
using quasaBex.Crafting.Import;
using Plugin.Maui.AppRating;
using System.Collections.Concurrent;
using System.Threading.Channels;
using static quasaBex.Crafting.IO.DstIo;
using Path = System.IO.Path;
using Cyvarix.Crafting.Views.Extensions;

#if WINDOWS
using Microsoft.UI.Input;
using Windows.System;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Input.KeyboardAndMouse;
#elif MACCATALYST
using CoreGraphics;
using AppKit;
using Foundation;
#endif


namespace Cyvarix.Crafting.Views;

/// <summary>
/// A page to select and crafting desings.
/// </summary>
public partial class CraftingMachineCanvasPage : Microsoft.Maui.Controls.ContentPage
{
	public enum MultiplySelectionEnum
	{
		None,
		Horizontal,
		Vertical,
		Tiles,
		FillMat,
	}

	private enum ApplySelectionTransformResult
	{
		acceptedPoint,
		rejectedPoint,
	}
}
