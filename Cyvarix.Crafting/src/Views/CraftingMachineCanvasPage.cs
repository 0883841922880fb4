using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using Newtonsoft.Json;
using SkiaSharp;
using System.Text.Json;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Win32;
using Cyvarix.Crafting.Extensions;
using Colors = Microsoft.Maui.Graphics.Colors;
using Microsoft.Maui.Platform;
using SkiaSharp.Views.Maui;
using System.Text.Json.Nodes;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Pages;
using Mopups.Services;
using System.Runtime.CompilerServices;
using Color = Microsoft.Maui.Graphics.Color;
using Cyvarix.Crafting.Services;
using CommunityToolkit.Mvvm.Input;
using Plugin.Maui.AppRating;
using System.Collections.Concurrent;
using System.Threading.Channels;
using Path = System.IO.Path;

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
	private enum ApplySelectionTransformResult
	{
		acceptedPoint,
		rejectedPoint,
	}
}
