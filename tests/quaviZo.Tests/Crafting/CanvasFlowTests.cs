/*
 * Drives the crafting canvas end to end inside the running headless app. Each flow starts from the
 * crafting home through AtHome, acts through view-model commands, menu items or taps run on the UI
 * thread with InvokeAsync, and then polls with UntilShown until the page on top has the expected
 * view model in the expected state. All tests share the one app from TestHost.App, so the order
 * matters: a flow first pops back to the root and then pushes the home. Tests that change modals,
 * files or the machine list put them back in finally blocks or cleanup loops.
 */
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using Cyvarix.Crafting;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>The crafting canvas reached from the crafting home through the app's own navigation, shown by the host.</summary>
public class CanvasFlowTests
{
    /// <summary>
    /// Takes the started app from the task's Result, so the first use blocks until startup has
    /// finished.
    /// </summary>
    static HeadlessApp App => TestHost.App.Result;
    static T Get<T>() => App.Services.GetRequiredService<T>();
    static Task<T> OnUi<T>(Func<T> read) => App.InvokeAsync(read);
    /// <summary>
    /// The top modal page wins over the shell's current page. The result is null when that page's
    /// binding context is not a T, so callers get null rather than a cast error.
    /// </summary>
    static T Shown<T>() where T : class => (Shell.Current.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage)?.BindingContext as T;
    /// <summary>
    /// Each poll reads the view model on the UI thread. ready is only called with a non-null view
    /// model of type T.
    /// </summary>
    static Task UntilShown<T>(Func<T, bool> ready) where T : class => TestHost.Until(() => OnUi(() => Shown<T>() is { } vm && ready(vm)));

    /// <summary>The crafting home, from the app's root (the units asked on a first visit already chosen).</summary>
    static async Task AtHome()
    {
        await TestHost.App;
        // The preference is written before navigating, so it is already set when the home page is
        // built.
        Preferences.Default.Set("CraftingDefaultDefined", true);
        await App.InvokeAsync(async () =>
        {
            // Popping to the root first gives every flow the same starting stack, whatever an
            // earlier test left pushed. The home is then pushed by route with empty parameters.
            await Shell.Current.Navigation.PopToRootAsync();
            await Get<INavigationService>().NavigateAsync("CraftingMachineHomePage", new());
        });
    }

    /// <summary>What the home does with the file picked on "Open".</summary>
    static OpenFileService Opener() => new(Get<INavigationService>(), Get<IPageDialogService>(), Get<ICraftingLastUsedColors>(), Get<II18n>());

    /// <summary>A new 12" x 12" project from the home's recent files panel.</summary>
    static async Task<CraftingMachineCanvasPageViewModel> NewProject()
    {
        await AtHome();
        // SmallCanvasSize is cast to IAsyncRelayCommand so the test can await the command rather
        // than just fire it.
        await App.InvokeAsync(() => ((IAsyncRelayCommand)Get<RecentFilesViewModel>().SmallCanvasSize).ExecuteAsync(null));
        // 304.8 is 12 × 25.4, a 12 inch side in millimetres. Waiting on this value also passes
        // over a canvas of another size left by an earlier test.
        await UntilShown<CraftingMachineCanvasPageViewModel>(vm => vm.SvgCanvasWidth == 304.8f);
        return Shown<CraftingMachineCanvasPageViewModel>();
    }

    /// <summary>
    /// item is a sub-menu item's class id as a string, such as "insertBasicShape" or
    /// "insertHorizontalLine".
    /// </summary>
    static async Task AddElement(CraftingMachineCanvasPageViewModel canvas, string item)
    {
        await App.InvokeAsync(() =>
        {
            // The Windows head shows the add menu in the final tool group; its items guard against double clicks.
            canvas.ToolbarSelectedItemCommand.Execute(canvas.FinalToolgroupItemSource.First(i => i.ItemClassID == "AddElementMenu"));
            // The sub-menu lookup runs in the same UI-thread call as the toolbar command, right
            // after the add menu item has been chosen.
            return TestHost.Press(new Command(() => canvas.SubMenuItemCommand.Execute(canvas.SubMenuItemSource.First(i => i.ItemClassID.ToString() == item))));
        });
    }

    /// <summary>
    /// The Tap helper finds the one label with the given text inside recent_files_view and taps its
    /// parent, the element that carries the gesture.
    /// </summary>
    [Fact]
    public async Task Each_canvas_tap_of_the_home_opens_its_size_and_capture_mat_reaches_the_device_selection()
    {
        // The home's own tap under the label shown, through its gesture recognizer (custom and capture mat guard against double clicks).
        static Task Tap(string label) => App.InvokeAsync(() => TestHost.Press(new Command(() =>
            TestHost.Tap((View)Shell.Current.CurrentPage.FindByName<View>("recent_files_view").GetVisualTreeDescendants().OfType<Label>().Single(l => l.Text == label).Parent))));

        // The app writes a mat height first: "12 x 24" is its landscape mat.
        foreach (var (label, width, height) in new[] { ("12 x 12", 304.8f, 304.8f), ("12 x 24", 609.6f, 304.8f), ("24 x 12", 304.8f, 609.6f), ("24 x 24", 609.6f, 609.6f) })
        {
            await AtHome();
            await Tap(label);
            // Width and height are compared as a tuple. For "12 x 24" the wait needs (609.6,
            // 304.8), which is 24 and 12 inches at 25.4 mm each.
            await UntilShown<CraftingMachineCanvasPageViewModel>(vm => (vm.SvgCanvasWidth, vm.SvgCanvasHeight) == (width, height));
        }
        // Whatever the custom-size or capture-mat flow leaves open is popped in the finally block,
        // one modal at a time, so later tests read the shell page again.
        try
        {
            await AtHome();
            // The label text is looked up through II18n, so the tap follows the app's current
            // language.
            await Tap(Get<II18n>().GetString2(LanguageKeys.crafting_recent_custom_size));
            await UntilShown<CraftingEmptyCanvasViewModel>(_ => true);
            // The empty-canvas page is a modal. It is popped so that the next Shown reads past it.
            await App.InvokeAsync(() => Shell.Current.Navigation.PopModalAsync());
            await AtHome();
            await Tap(Get<II18n>().GetString2(LanguageKeys.crafting_title_capture_mat));
            await UntilShown<CaptureMatDeviceSelectionViewModel>(_ => true);
        }
        finally { await App.InvokeAsync(async () => { while (Shell.Current.Navigation.ModalStack.Count > 0) await Shell.Current.Navigation.PopModalAsync(); }); }
    }

    [Fact]
    public async Task A_saved_project_reopens_whole_from_its_file()
    {
        // NewProject returns the canvas view model that was shown. The save and the reopen below
        // are both checked against this instance.
        var canvas = await NewProject();
        await App.InvokeAsync(() =>
        {
            // The two triangles are disjoint cut paths; after the reopen the test counts exactly
            // two path elements.
            canvas.CraftingDocument.Insert([ElementFactory.CreateCutPathWithSvgPathData("M0,0 L10,0 L10,10 Z", new CraftingDocumentRGB()),
                ElementFactory.CreateCutPathWithSvgPathData("M20,0 L30,0 L30,10 Z", new CraftingDocumentRGB())], null);
            return 0;
        });
        // The Windows head saves through the file saver, under the project's name (what its save dialog suggests),
        // and opens a saved project from its file (the recent list there is the vault's).
        var kept = "Kept " + Guid.NewGuid();
        // The name is set and the save started in one UI-thread call, so the save sees the unique
        // name.
        await App.InvokeAsync(() => { canvas.ProjectName = kept; return ((IAsyncRelayCommand)canvas.SaveClickCommand).ExecuteAsync(null); });
        // Name and path are read after the save, since the save rewrites both. A name "Kept X"
        // becomes "Kept X (Windows)", stored as "Kept X (Windows).ccm".
        var (name, file) = (canvas.ProjectName, canvas.FolderPath);
        Assert.Equal(($"{kept} (Windows)", $"{kept} (Windows).ccm"), (name, Path.GetFileName(file)));
        Assert.True(File.Exists(file));

        await AtHome();
        // The file is reopened the way the home's Open does it, with an encryption helper built
        // from the app's own sodium and key services.
        await App.InvokeAsync(() => Opener().OpenCCMInCanvas(file, name, Path.GetDirectoryName(file), new CraftingEncryptionHelper(Get<ILibSodium>(), Get<IMsnCryptKeys>())));
        // vm != canvas rules out the page that was already showing the project before the save.
        await UntilShown<CraftingMachineCanvasPageViewModel>(vm => vm != canvas && vm.ProjectName == name);
        Assert.Equal(2, Shown<CraftingMachineCanvasPageViewModel>().CraftingDocument.Elements.OfType<ICraftingDocumentPathElement>().Count());
        // The saved project leaves the recent list it joined (a desktop keeps a project it could not upload for the next login).
        foreach (var info in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ready-to-sync"), "*.json"))
            if (File.ReadAllText(info).Contains(kept))
                Get<IRecentFilesService>().DeleteFile(Path.GetFileNameWithoutExtension(info));
    }

    [Fact]
    public async Task A_png_opened_from_the_home_and_cut_to_paths_lands_on_the_canvas_as_its_traced_outline()
    {
        await AtHome();
        // A 40×40 transparent bitmap with one black 20×20 square at (10,10) gives one closed shape
        // to trace.
        using var bitmap = new SkiaSharp.SKBitmap(40, 40);
        bitmap.Erase(SkiaSharp.SKColors.Transparent);
        using (var draw = new SkiaSharp.SKCanvas(bitmap)) draw.DrawRect(10, 10, 20, 20, new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Black });
        var png = new MemoryStream(SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray());

        await App.InvokeAsync(() => Opener().OpenImageInCanvas(png, "square", ".png", "square.png"));
        // The wizard is ready once it reports the PNG type and has loaded the image.
        await UntilShown<InsertImagePageViewModel>(wizard => wizard.Type == InsertImageFileType.PNG && wizard.Image != null);
        await App.InvokeAsync(() =>
        {
            var wizard = Shown<InsertImagePageViewModel>();
            // Cut to paths is chosen through the radio command before the apply command runs.
            wizard.RadioButtonCommand.Execute(SelectedInsertImageEnum.CutToPaths);
            wizard.ApplyInsertImage.Execute(null);
            return 0;
        });
        await UntilShown<CraftingMachineCanvasPageViewModel>(vm => vm.CraftingDocument.Elements.Any());
        // Assert.Single checks that exactly one path element was produced, and that it is a cut.
        var cut = Assert.Single(Shown<CraftingMachineCanvasPageViewModel>().CraftingDocument.Elements.OfType<ICraftingDocumentPathElement>());
        Assert.Equal(CraftingPathType.cut, cut.PathType);
    }

    [Fact]
    public async Task A_pdf_opened_from_the_home_lands_on_the_canvas_with_its_page()
    {
        await AtHome();
        var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
        // An A4 page with one stroked 100×100 rectangle at (50,50), in PDF units.
        var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
        page.SetStrokeColor(0, 0, 0);
        page.DrawRectangle(new UglyToad.PdfPig.Core.PdfPoint(50, 50), 100, 100);
        // The file is written under the app data folder because OpenImageInCanvas is also given
        // its path.
        var file = Path.Combine(FileSystem.AppDataDirectory, "flow.pdf");
        File.WriteAllBytes(file, builder.Build());

        await App.InvokeAsync(() => Opener().OpenImageInCanvas(File.OpenRead(file), "flow", ".pdf", file));
        // Apply runs only after parsing has finished; applying earlier could find no page to
        // insert.
        await UntilShown<InsertImagePageViewModel>(wizard => wizard.Type == InsertImageFileType.PDF && wizard.IsParsingFinished());
        await App.InvokeAsync(() => { Shown<InsertImagePageViewModel>().ApplyInsertPDF.Execute(null); return 0; });
        await UntilShown<CraftingMachineCanvasPageViewModel>(vm => vm.CraftingDocument.Elements.OfType<ICraftingDocumentPathElement>().Any());
    }

    [Fact]
    public async Task A_basic_shape_is_added_to_the_canvas()
    {
        var canvas = await NewProject();
        // The app's error count is taken before the insert, so any error logged while adding the
        // shape fails the test.
        var errors = App.Errors.Count;
        await AddElement(canvas, "insertBasicShape");
        // The shape list fills after the page appears, so the test waits for SampleData before
        // picking from it.
        await UntilShown<CommonShapesViewModel>(shapes => shapes.SampleData.Any());
        await App.InvokeAsync(() =>
        {
            var shapes = Shown<CommonShapesViewModel>();
            shapes.SelectShapeCommand.Execute(shapes.SampleData.First());
            shapes.ApplyShapeSelectCommand.Execute(null);
            return 0;
        });
        await UntilShown<CraftingMachineCanvasPageViewModel>(vm => vm.CraftingDocument.Elements.OfType<ICraftingDocumentPathElement>().Any());
        Assert.Equal(errors, App.Errors.Count);
    }

    [Fact]
    public async Task A_line_is_inserted()
    {
        var canvas = await NewProject();
        await AddElement(canvas, "insertHorizontalLine");
        await TestHost.Until(() => OnUi(() => canvas.CraftingDocument.Elements.OfType<EmbeddedSvgElement>().Any()));
        // The precision of 1 rounds both values to one decimal place, so a width from 39.95 up to
        // under 40.05 passes.
        Assert.Equal(40, canvas.CraftingDocument.Elements.OfType<EmbeddedSvgElement>().Single().getElementBounds().Value.Width, 1);
    }

    [Fact]
    public async Task Send_to_machine_in_the_top_menu_follows_the_machines_and_the_design()
    {
        var machines = Get<ICraftingMachinesService>();
        // The machine list is copied with ToList, so deleting machines below does not empty the
        // copy that is put back later.
        var kept = machines.Machines.ToList();
        // The canvas page's own menu bar (the Windows head shows it), as it stands: the page builds it anew after changes.
        static MenuFlyoutItem Item(string id) => Shell.Current.CurrentPage.MenuBarItems.SelectMany(b => b).OfType<MenuFlyoutItem>().Single(i => i.ClassId == id);
        try
        {
            foreach (var machine in kept) machines.DeleteMachine(machine);
            // A single Wi-Fi machine leaves the send item with exactly one target.
            machines.AddOrMergeMachine(new CraftingMachinesItem { MachineName = "Menu", MacAddress = "aa:bb:cc:dd:ee:46", ConnectionType = CraftingMachineConnectionType.wifi });
            var canvas = await NewProject();
            await App.InvokeAsync(() =>
            {
                canvas.CraftingDocument.Insert([ElementFactory.CreateCutPathWithSvgPathData("M0,0 h40 v40 h-40 Z", new CraftingDocumentRGB())], null);
                // The menu's enabled state is only checked after this update has run on the new
                // element.
                canvas.Update_PopulateFilmstrip_SaveCCM(); // what the canvas runs after an insert
                return 0;
            });
            // Both conditions are needed: the start button shows the design can be sent, and the
            // menu item is read again from the rebuilt menu bar.
            await TestHost.Until(() => OnUi(() => canvas.StartButtonEnabled && Item("menuItemSendToMachine").IsEnabled));

            // The machine is removed, then the shape is selected through Edit > Select All: nothing to send to.
            foreach (var machine in machines.Machines.ToList()) machines.DeleteMachine(machine);
            // Select All is run through IMenuItemController.Activate, the way a click on the menu
            // item would.
            await App.InvokeAsync(() => { ((IMenuItemController)Item("menuItemSelectAll")).Activate(); return 0; });
            await TestHost.Until(() => OnUi(() => canvas.HasSelection && !Item("menuItemSendToMachine").IsEnabled));
        }
        finally
        {
            await App.InvokeAsync(() =>
            {
                foreach (var machine in machines.Machines.ToList()) machines.DeleteMachine(machine);
                foreach (var machine in kept) machines.AddOrMergeMachine(machine);
                // Putting the kept machines back marks the first one added as default, as
                // CraftingRuleTests shows for AddOrMergeMachine. The earlier default is therefore
                // set again explicitly.
                if (kept.FirstOrDefault(m => m.IsDefault) is { } chosen) machines.SetDefaultMachine(chosen);
                return 0;
            });
        }
    }
}
