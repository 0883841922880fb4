/*
 * Builds every crafting view and checks three of them on screen, all on the app's UI thread from
 * TestHost.App. Each test first awaits the shared resources task. That task merges quaviZo's
 * App.xaml dictionary into Application.Current.Resources once and copies its Light-prefixed keys
 * under their bare names. Make resolves or reflectively constructs each view, while UiThreadOutput
 * keeps UI-thread console text apart, so an exception that a constructor only prints still fails
 * the test. The other tests compare pixel snapshots or border colours before and after a change.
 */
using System.Reflection;
using CraftingDocumentNS;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Controls.Crafting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace quaviZo.Tests.Crafting;

/// <summary>The views of Cyvarix.Crafting on the app's resources (quaviZo's App.xaml, Light theme as App.SetTheme copies it).</summary>
public class CraftingViewTests
{
    // Their view models fetch the plans from the server as they are made: the server tests build them.
    static readonly string[] Pending = ["SubscriptionPage", "SubscriptionSuccessPage"];
    /// <summary>
    /// Static and lazy, so the XAML is loaded and merged once however many tests await it; later
    /// awaits get the finished task.
    /// </summary>
    static readonly Lazy<Task> resources = new(() => TestHost.App.Result.InvokeAsync(() =>
    {
        var xaml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../quaviZo/src/App.xaml"));
        // head is where the Application element starts; inner is just past the first
        // <ResourceDictionary> tag, whose 20 characters the offset skips.
        int head = xaml.IndexOf("<Application "), inner = xaml.IndexOf("<ResourceDictionary>") + 20;
        // The Application opening tag, renamed to ResourceDictionary and stripped of x:Class,
        // keeps the namespace declarations the inner XAML needs; the content up to the last
        // closing ResourceDictionary tag is appended and closed again, so the entries load without
        // the app's code-behind class.
        var dictionary = new ResourceDictionary().LoadFromXaml(xaml[head..(xaml.IndexOf('>', head) + 1)].Replace("<Application ", "<ResourceDictionary ").Replace("x:Class=\"quaviZo.App\"", "")
            + xaml[inner..xaml.LastIndexOf("</ResourceDictionary>")] + "</ResourceDictionary>");
        var app = Application.Current.Resources;
        app.MergedDictionaries.Add(dictionary);
        // Each key starting with Light is also stored without those five letters, e.g.
        // LightPrimary as Primary, unless the app already has that key; the keys are listed before
        // any is written.
        foreach (var key in dictionary.Keys.Where(k => k.StartsWith("Light") && !app.ContainsKey(k[5..])).ToList()) app[key[5..]] = dictionary[key];
        return 0;
    }));

    /// <summary>What the UI thread (where the views are made) prints; the app's background work prints on to the console.</summary>
    sealed class UiThreadOutput(TextWriter console) : StringWriter
    {
        /// <summary>
        /// Each overload checks the calling thread: UI-thread text goes into the buffer the
        /// construction test reads, anything else passes on to the saved console writer.
        /// </summary>
        public override void Write(char value) { if (MauiHost.UiThread.Current.IsUiThread) base.Write(value); else console.Write(value); }
        public override void Write(char[] buffer, int index, int count) { if (MauiHost.UiThread.Current.IsUiThread) base.Write(buffer, index, count); else console.Write(buffer, index, count); }
        public override void Write(string value) { if (MauiHost.UiThread.Current.IsUiThread) base.Write(value); else console.Write(value); }
    }

    /// <summary>From the app's services, or made with them (view models the test host does not register); delegates null.</summary>
    static object Make(IServiceProvider services, Type type, int depth = 0)
    {
        if (services.GetService(type) is { } service) return service;
        // Abstract types, delegates, primitives and strings are not built, and recursion stops
        // past depth 4; each answers null.
        if (depth > 4 || type.IsAbstract || typeof(Delegate).IsAssignableFrom(type) || type.IsPrimitive || type == typeof(string)) return null;
        var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
        // Uses the constructor with the most parameters, making each one level deeper; a null
        // result falls back to the declared default, otherwise null is passed, which reflection
        // turns into the default for a value type.
        return constructor?.Invoke(constructor.GetParameters().Select(p => Make(services, p.ParameterType, depth + 1) ?? (p.HasDefaultValue ? p.DefaultValue : null)).ToArray());
    }

    [Fact]
    public async Task Every_crafting_view_constructs()
    {
        var app = await TestHost.App;
        await resources.Value;
        var failures = new List<string>();
        // Picks pages, content views, data templates, and any other element with a non-public
        // InitializeComponent, leaving out open generics and the Pending pages.
        foreach (var type in typeof(CraftingMachineCanvasPage).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters && !Pending.Contains(t.Name)
            && (typeof(Page).IsAssignableFrom(t) || typeof(ContentView).IsAssignableFrom(t) || typeof(DataTemplate).IsAssignableFrom(t)
                || typeof(Element).IsAssignableFrom(t) && t.GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic) != null)))
            await app.InvokeAsync(() =>
            {
                // Console.Out is swapped for each type and restored in finally, so one view's
                // output never lands in another's check.
                var console = Console.Out;
                var written = new UiThreadOutput(console);
                Console.SetOut(written); // some constructors catch their faults and only print them
                try { Make(app.Services, type); }
                catch (Exception e) { failures.Add($"{type.Name}: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}"); }
                finally { Console.SetOut(console); }
                // Printed text mentioning Exception counts as a failure even when construction
                // returned.
                if (written.ToString().Contains("Exception")) failures.Add($"{type.Name}: {written}");
                return 0;
            });
        Assert.Empty(failures);
    }

    [Fact]
    public async Task Canvas_page_draws_a_shape_added_through_its_view_model()
    {
        var app = await TestHost.App;
        await resources.Value;
        // Counts strongly red pixels over a flat index: for a 400 by 300 snapshot i runs over
        // 120000 values, with x = i % 400 and y = i / 400.
        static int Red(SKBitmap b) => Enumerable.Range(0, b.Width * b.Height).Count(i => b.GetPixel(i % b.Width, i / b.Width) is { Red: > 200, Green: < 60, Blue: < 60 });
        var (vm, view) = await app.InvokeAsync(() =>
        {
            var page = ActivatorUtilities.CreateInstance<CraftingMachineCanvasPage>(app.Services);
            var view = page.FindByName<SKCanvasView>("CanvasView");
            (view.WidthRequest, view.HeightRequest) = (400, 300);
            var vm = (CraftingMachineCanvasPageViewModel)page.BindingContext;
            vm.CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
            return (vm, view);
        });
        // The first paint fits the canvas into the view (a timer sets the draw matrix and paints again).
        await TestHost.Until(() => app.InvokeAsync(() => { view.InvalidateSurface(); return vm.DrawMatrix != SKMatrix.Empty; }));
        var before = await app.InvokeAsync(() => { view.InvalidateSurface(); return Red(view.Snapshot()); });
        var after = await app.InvokeAsync(() =>
        {
            // A closed 100 by 100 square path with red 255; the assertion below needs more than
            // 100 red pixels beyond the baseline.
            vm.CraftingDocument.Insert([ElementFactory.CreateCutPathWithSvgPathData("M20,20 L120,20 L120,120 L20,120 Z", new CraftingDocumentRGB { r = 255 })], null);
            view.InvalidateSurface();
            return Red(view.Snapshot());
        });
        Assert.True(after > before + 100, $"red pixels before {before}, after {after}");
    }

    [Fact]
    public async Task Font_preview_shows_a_one_letter_sample_not_the_ellipsis()
    {
        var app = await TestHost.App;
        await resources.Value;
        // What the preview draws for a sample that fits its width (the ellipsis alone is what it draws for nothing that fits).
        Task<byte[]> Drawn(string sample) => app.InvokeAsync(() =>
        {
            var preview = new CraftingFontPreviewView();
            var view = preview.FindByName<SKCanvasView>("canvasView");
            (view.WidthRequest, view.HeightRequest) = (200, 40);
            preview.Source = new CraftingFontItem { Font = new CraftingFont { Name = "One", FontSample = sample, TypefaceMaker = SKTypeface.CreateDefault } };
            return view.Snapshot().Bytes;
        });
        // Had the one-letter sample been drawn as the ellipsis, the two snapshots would be
        // byte-for-byte equal.
        Assert.NotEqual(await Drawn("\u2026"), await Drawn("a"));
    }

    [Fact]
    public async Task An_icon_button_follows_palette_changes_only_while_on_screen()
    {
        var app = await TestHost.App;
        await resources.Value;
        await app.InvokeAsync(() =>
        {
            var button = new EmbIconButton { IsActive = true };
            var frame = button.FindByName<Frame>("btnFrame");
            var page = new ContentPage { Content = button };
            var window = new Window(page);
            bool RepaintedOnPaletteChange()
            {
                // An unlikely colour is written first as a marker, so the palette bump counts as a
                // repaint only if it replaced it.
                var unpainted = frame.BorderColor = Color.FromRgb(1, 2, 3);
                quasaBex.App.Shared.Models.AppColors.BumpUpdateCounter();
                return frame.BorderColor != unpainted;
            }
            Assert.True(RepaintedOnPaletteChange());
            window.Page = null; // its page closed
            Assert.False(RepaintedOnPaletteChange());
            window.Page = page; // and shown again
            Assert.True(RepaintedOnPaletteChange());
            return 0;
        });
    }
}
