/*
 * Sets the mouse pointer on MAUI elements through their WinUI platform view. SetCustomCursor
 * attaches pointer handlers. On enter, an enabled element gets either a system cursor mapped from
 * CursorIcon, or a named cursor resource loaded from the shared assembly for CustomCursorIcon; the
 * arrow is used if that load fails. On exit, the arrow is restored. ForceSetCursor makes the same
 * choice at once, without handlers. Both write the cursor through reflection, because the WinUI
 * property they set is protected.
 */
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Platform;
using Windows.UI.Core;
using quasaBex.App.Shared.Enums;

namespace quasaBex.App.Shared.Extensions;

public static class CursorExtensions
{
    public static void SetCustomCursor(this VisualElement visualElement, object cursor, IMauiContext mauiContext)
    {
        ArgumentNullException.ThrowIfNull(mauiContext);
        var platformView = visualElement.ToPlatform(mauiContext);
        // Each call adds a new pair of handlers to the platform view, and none is removed in this
        // class.
        platformView.PointerEntered += (s, a) =>
        {
            // A disabled element keeps whatever cursor is current when the pointer enters.
            if (!visualElement.IsEnabled)
                return;

            // A cursor argument of any other type is ignored, and the pointer is left unchanged.
            if (cursor is CursorIcon)
            {
                var cursorIcon = (CursorIcon)cursor;
                platformView.ChangeCursor(Microsoft.UI.Input.InputCursor.CreateFromCoreCursor(new(GetCursor(cursorIcon), 1)));
            }
            else if (cursor is CustomCursorIcon)
            {
                var cursorIcon = (CustomCursorIcon)cursor;
                // The resource name is the enum member's name in upper case. For example, a member
                // named Grab is looked up as "GRAB".
                var customCursor = LoadCustomCursor("quasaBex.App.Shared.dll", cursorIcon.ToString().ToUpper());
                if (customCursor != null)
                    platformView.ChangeCursor(customCursor);
                else
                    platformView.ChangeCursor(Microsoft.UI.Input.InputCursor.CreateFromCoreCursor(new(GetCursor(CursorIcon.Arrow), 1)));
            }
            return;
        };

        platformView.PointerExited += (s, a) =>
        {
            platformView.ChangeCursor(Microsoft.UI.Input.InputCursor.CreateFromCoreCursor(new(GetCursor(CursorIcon.Arrow), 1)));
            return;
        };
    }

    [SuppressMessage("Interoperability", "CA1416:Plattformkompatibilität prüfen", Justification = "<Ausstehend>")]
    private static Microsoft.UI.Input.InputCursor? LoadCustomCursor(string moduleName, string cursorName)
    {
        try
        {
            // Any exception, such as a resource that is not found, becomes null, and callers then
            // fall back to the arrow.
            return Microsoft.UI.Input.InputDesktopNamedResourceCursor.CreateFromModule(moduleName, cursorName);
        }
        catch
        {
            return null;
        }
    }

    public static void ForceSetCursor(this VisualElement visualElement, object cursor, IMauiContext mauiContext)
    {
        ArgumentNullException.ThrowIfNull(mauiContext);
        var platformView = visualElement.ToPlatform(mauiContext);

        if (cursor is CursorIcon)
        {
            var cursorIcon = (CursorIcon)cursor;
            platformView.ChangeCursor(Microsoft.UI.Input.InputCursor.CreateFromCoreCursor(new(GetCursor(cursorIcon), 1)));
        }
        else if (cursor is CustomCursorIcon)
        {
            var cursorIcon = (CustomCursorIcon)cursor;
            var customCursor = LoadCustomCursor("quasaBex.App.Shared.dll", cursorIcon.ToString().ToUpper());
            if (customCursor != null)
                platformView.ChangeCursor(customCursor);
            else
                platformView.ChangeCursor(Microsoft.UI.Input.InputCursor.CreateFromCoreCursor(new(GetCursor(CursorIcon.Arrow), 1)));
        }
    }

    /// <summary>
    /// ProtectedCursor is not public on UIElement, so it is set by reflection with the NonPublic
    /// flag included.
    /// </summary>
    private static void ChangeCursor(this Microsoft.UI.Xaml.UIElement uiElement, Microsoft.UI.Input.InputCursor cursor) =>
        typeof(Microsoft.UI.Xaml.UIElement).InvokeMember("ProtectedCursor", System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, uiElement, [cursor]);

    /// <summary>
    /// Unlisted CursorIcon values map to the arrow.
    /// </summary>
    private static CoreCursorType GetCursor(CursorIcon cursor)
    {
        return cursor switch
        {
            CursorIcon.Hand => CoreCursorType.Hand,
            CursorIcon.IBeam => CoreCursorType.IBeam,
            CursorIcon.Cross => CoreCursorType.Cross,
            CursorIcon.Custom => CoreCursorType.Custom,
            CursorIcon.Help => CoreCursorType.Help,
            CursorIcon.SizeNortheastSouthwest => CoreCursorType.SizeNortheastSouthwest,
            CursorIcon.SizeNorthSouth => CoreCursorType.SizeNorthSouth,
            CursorIcon.SizeWestEast => CoreCursorType.SizeWestEast,
            CursorIcon.SizeNorthwestSoutheast => CoreCursorType.SizeNorthwestSoutheast,
            CursorIcon.UniversalNo => CoreCursorType.UniversalNo,
            CursorIcon.UpArrow => CoreCursorType.UpArrow,
            CursorIcon.Arrow => CoreCursorType.Arrow,
            CursorIcon.SizeAll => CoreCursorType.SizeAll,
            CursorIcon.Wait => CoreCursorType.Wait,
            _ => CoreCursorType.Arrow,
        };
    }
}
