using Cyvarix.Crafting.Views.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using quasaBex.Core.Numerics;
using quasaBex.Crafting.GalleryObject;
using quasaBex.Crafting.Library.ArtObject;
using quasaBex.Crafting.Settings;
using SkiaSharp;
using Cyvarix.Crafting.Enums;
using Cyvarix.Crafting.Features;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Pages;
using Mopups.Services;
using quasaBex.Crafting.IO;
using quasaBex.Crafting.Library;
using static Cyvarix.Crafting.Enums.RelativeStitchMovementEnum;
using quasaBex.Crafting.Core.DataModel;
using Color = Microsoft.Maui.Graphics.Color;
using Cyvarix.Crafting.ViewModels;
using Point = quasaBex.Crafting.Library.Point;
using Cyvarix.Crafting.Utils;
using quasaBex.Crafting.Extensions;
using quasaBex.Crafting.VectorMath;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Features.Dxf;
using quasaBex.Crafting.Import;
using Vector2 = quasaBex.Core.Numerics.Vector2;
using System.Threading.Channels;
using Path = System.IO.Path;
using Cyvarix.Crafting.Views;
using quasaBex.Crafting.Adapters;
using quasaBex.Crafting.ExportImport;
using SKPoint = SkiaSharp.SKPoint;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Touch details shared across handlers of one gesture, so later events see what the first touch
/// hit.
/// </summary>
internal class SharedTouchState
{
	internal bool HasCapturedTracker { get; set; }
	
	internal TouchType? TouchType { get; set; }
	
	internal SKPoint TouchPoint { get; set; }
	
	internal PathHandleType? RectCorner { get; set; }
	
	/// <summary>
	/// Reports whether the current touch began on a scrollbar. The tuple is (vertical, horizontal);
	/// only one can be true, and both are false when TouchType is null or any other kind.
	/// </summary>
	internal bool IsScrollbar(out (bool, bool) sb)
	{
		if (TouchType == Cyvarix.Crafting.Views.TouchType.scrollbarVertical)
		{
			sb = (true, false);
			return true;
		}
		
		if (TouchType == Cyvarix.Crafting.Views.TouchType.scrollbarHorizontal)
		{
			sb = (false, true);
			return true;
		}
		
		sb = (false, false);
		return false;
	}

	/// <summary>
	/// Plain counter; nothing here resets it, so the caller owns when it starts from zero.
	/// </summary>
	internal int SelectionChangeCount { get; set; }
	internal Action AddPreUndo { get; set; }
}
