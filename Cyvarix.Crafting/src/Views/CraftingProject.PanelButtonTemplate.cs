/*
 * Builds the item template for radio-style panel buttons: a two-column grid with a radio glyph and
 * a title, sized 32 high on WinUI, Android and iOS and left to auto size (-1) elsewhere. The grid
 * takes the templated parent as its binding context, so the children's triggers read the parent's
 * Selected value, and taps run the parent's Command with its CommandParameter.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views.Modals;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Newtonsoft.Json;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Extensions;
using Application = Microsoft.Maui.Controls.Application;
using Page = Microsoft.Maui.Controls.Page;
using Thread = System.Threading.Thread;
using Stopwatch = System.Diagnostics.Stopwatch;
using DataTemplate = Microsoft.Maui.Controls.DataTemplate;
using DynamicResource = Microsoft.Maui.Controls.Internals.DynamicResource;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Primitives;
using ContentView = Microsoft.Maui.Controls.ContentView;
using Font = Microsoft.Maui.Font;
using System.Security.Cryptography;
using SkiaSharp.Extended.UI.Controls;
using Thickness = Microsoft.Maui.Thickness;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
    #region Panel Button Templates
    private DataTemplate LoadDataTemplate()
    {
        // The factory runs once per templated control, so each instance gets its own grid, gesture
        // and labels.
        return new DataTemplate(() =>
        {
            var platform = DeviceInfo.Platform;
            var grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(32) },
                    new ColumnDefinition() { Width = GridLength.Star },
                },
                ColumnSpacing = 8,
                HeightRequest = platform == DevicePlatform.WinUI || platform == DevicePlatform.Android || platform == DevicePlatform.iOS ? 32 : -1,
            };
            // Children inherit this context, which is why the Selected bindings in both triggers
            // need no explicit source.
            grid.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));

            var tap = new TapGestureRecognizer();
            // Binding the gesture rather than copying values keeps later Command or
            // CommandParameter changes on the parent in effect.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Command", source: RelativeBindingSource.TemplatedParent));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("CommandParameter", source: RelativeBindingSource.TemplatedParent));
            grid.GestureRecognizers.Add(tap);

            // The page's resources are checked first and the application's only as a fallback; if
            // neither has the key, fontIcons stays null.
            if (!Resources.TryGetValue("FontIcons", out var fontIcons))
                Application.Current?.Resources.TryGetValue("FontIcons", out fontIcons);

            var icon = new Label()
            {
                Text = FontIcons.Radio_off,
                FontSize = 32,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        // When Selected matches True, this swaps the off glyph for the on glyph
                        // and applies the highlight colour; otherwise the plain settings below
                        // apply.
                        Binding = new Binding("Selected"),
                        Value = "True",
                        Setters =
                        {
                            new() { Property = Label.TextProperty, Value = FontIcons.Radio_on },
                            new() { Property = Label.TextColorProperty, Value = new DynamicResource("EmbroideryHighlightColor") },
                        }
                    }
                },
            };
            icon.SetValue(Label.FontFamilyProperty, fontIcons);
            icon.SetValue(CursorBehavior.CursorProperty, CursorIcon.Pointer);
            // This is the unselected colour; the trigger's colour setter takes precedence over it
            // while Selected matches.
            icon.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

            var title = new Label()
            {
                StyleClass = new List<string> { "LabelPanelSubHeading" },
                VerticalTextAlignment = TextAlignment.Center,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("Selected"),
                        Value = "True",
                        Setters =
                        {
                            new() { Property = Label.TextColorProperty, Value = new DynamicResource("EmbroideryHighlightColor") }
                        }
                    }
                },
            };
            // Text comes from the templated parent explicitly because the inherited context
            // supplies only Selected to the triggers.
            title.SetBinding(Label.TextProperty, new Binding("Text", source: RelativeBindingSource.TemplatedParent));

            var line = new ContentView();
            // The span stretches the empty view across both columns of the single row, over the
            // icon and title.
            Grid.SetColumnSpan(line, 2);

            // Without an explicit position, the icon lands in column 0 of row 0, and the title
            // goes to column 1.
            grid.Add(icon);
            grid.Add(title, 1);
            grid.Add(line);

            return grid;
        });
    }
    #endregion
}
