using Cyvarix.Crafting.Views.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using SkiaSharp;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Pages;
using Mopups.Services;
using Color = Microsoft.Maui.Graphics.Color;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Channels;
using Path = System.IO.Path;
using Cyvarix.Crafting.Views;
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

	/// <summary>
	/// The touch type a touch started with, when it differs from the one it ends with.
	/// </summary>
	internal TouchType? StarterTouchType { get; set; }
	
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

/// <summary>
/// The undo step of a touch that changes nothing.
/// </summary>
internal static class UndoStack
{
	internal static readonly Action PreNoop = () => { };
}
