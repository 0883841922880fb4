using System.Text.RegularExpressions;
using CraftingDocumentNS;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.CaptureMat;
using Cyvarix.Crafting.Views.PrepareProject;
using CutterStandIn;
using Mopups.Interfaces;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>The crafting page flows as a user goes through them: the app's pages shown through its own navigation.</summary>
[Collection("Cutter")]
public class PageFlowTests
{
    /// <summary>From the page a new user's start reaches (the app's pages go back no further than the one above its
    /// root), navigates to the page by its registered route and waits until it is shown.</summary>
    static async Task<MauiHost.HeadlessApp> Show<TPage>(Dictionary<string, object> parameters) where TPage : Page
    {
        var app = await TestHost.App;
        var navigation = TestHost.Get<INavigationService>();
        // Both steps run on the app's dispatcher. The first sets a known base page, so the route
        // is pushed over the onboarding page whatever an earlier test left on screen.
        await app.InvokeAsync(async () => { await navigation.NavigateAsync("/SewnetOnboardingPage"); await navigation.NavigateAsync(typeof(TPage).Name, parameters); });
        // Navigation finishes asynchronously, so the page is only usable once it is current.
        await TestHost.Until(() => app.CurrentPage is TPage);
        return app;
    }

    /// <summary>
    /// Every test calls this in its finally block, so the next test starts from the same page.
    /// </summary>
    static Task Root(MauiHost.HeadlessApp app) => app.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"));

    [Fact]
    public async Task Prepare_project_lays_two_shapes_out_on_the_cut_project_and_sends_them_to_the_cutter()
    {
        using var machine = new CutterMachine(0) { Mac = "aa:bb:cc:dd:ee:22", MatIn = true }.Start();
        // port_number is static and shared. The finally block puts back 8080, and the "Cutter"
        // collection keeps these tests from running in parallel with the others that change it.
        CutterConnectionFactory.port_number = machine.Port;
        var machines = TestHost.Get<ICraftingMachinesService>();
        var item = machines.AddOrMergeMachine(new CraftingMachinesItem { LastKnownIPAddress = "127.0.0.1", MacAddress = machine.Mac, MachineSize = CraftingMachineSize._12inch, ConnectionType = CraftingMachineConnectionType.wifi, MachineName = "stand-in" });
        var app = await Show<CraftingMachineCanvasPage>(new());
        try
        {
            var canvas = (CraftingMachineCanvasPageViewModel)app.CurrentPage.BindingContext;
            await app.InvokeAsync(() =>
            {
                machines.SetDefaultMachine(item); // as the machine picker does; the canvas asks the machine for its firmware
                // Two 40-unit squares at x 0 and 80, so they do not overlap. They share one
                // colour.
                canvas.CraftingDocument.Insert(new[] { 0, 80 }.Select(x => ElementFactory.CreateCutPathWithSvgPathData($"M{x},0 h40 v40 h-40 Z", new CraftingDocumentRGB { r = 170, g = 129, b = 172 })), null);
                canvas.Update_PopulateFilmstrip_SaveCCM(); // what the canvas runs after an insert
                return 0;
            });
            // "0" is the default when no firmware version has been stored. Both the stored version
            // and the enabled button are needed before the project can start.
            await TestHost.Until(() => TestHost.Get<IPreferences>().Get("Software_Version", "0") != "0" && canvas.StartButtonEnabled);
            await app.InvokeAsync(() => canvas.CraftingProject.ExecuteAsync(null));

            // Prepare project (a 12" machine: the 24" x 12" mat in portrait), then Continue on the material page.
            await TestHost.Until(() => app.CurrentPage is PrepareProjectPopup { BindingContext: PrepareProjectViewModel { SelectedCraftingMat: not null } });
            var prepare = (PrepareProjectViewModel)app.CurrentPage.BindingContext;
            // A 12" machine gets the portrait 24" x 12" mat by default.
            Assert.Equal(CraftingMatItem.keyMat24InchBy12InchPortrait, prepare.SelectedCraftingMat.CraftingMat.Key);
            await app.InvokeAsync(() =>
            {
                // The first Apply leaves the mat step for the material step. The second applies
                // the chosen material.
                prepare.ApplyPrepareProjectCommand.Execute(null);
                prepare.OnMaterialTypeItemCommand(prepare.CraftingMaterialItems.First(m => m.Key == "copy-paper"));
                prepare.ApplyPrepareProjectCommand.Execute(null);
                return 0;
            });
            await TestHost.Until(() => app.CurrentPage is CraftingProject);
            var project = (CraftingProjectViewModel)app.CurrentPage.BindingContext;
            // Both squares have the same colour, so they form a single batch.
            await TestHost.Until(() => project.Materials.Count == 1);
            Assert.Equal("Batches (1)", project.MaterialCount);
            var bounds = project.CurrentCraftingDocument.Elements.OfType<ICraftingDocumentPathElement>().Select(p => ((ICraftingDocumentElement)p).getElementBounds().Value).ToList();
            Assert.Equal(2, bounds.Count);
            // The limits are in mm: 304.8 is 12" across and 609.6 is 24" down the portrait mat.
            Assert.All(bounds, b => Assert.True(b.Left >= 0 && b.Top >= 0 && b.Right <= 304.8f && b.Bottom <= 609.6f, b.ToString()));

            await app.InvokeAsync(() => { project.SendToCutter.Execute(null); return 0; });
            await TestHost.Until(() => app.CurrentPage?.BindingContext is SendToCutterPopupPageViewModel { VisiblePage: SendToCutterPage.InsertTools });
            await app.InvokeAsync(() => TestHost.Press(((SendToCutterPopupPageViewModel)app.CurrentPage.BindingContext).StartCommand));
            await TestHost.Until(() => machine.Announced > 0 && machine.Received == machine.Announced);
            Assert.Equal(2, Regex.Matches(machine.Plt, @"U(?!0,0 )\d+,\d+ D").Count); // the two squares (the blade's drag stroke starts at 0,0)
        }
        finally
        {
            // The clean-up undoes the shared state the test set: the saved machine, the static
            // port and the page stack.
            machines.DeleteMachine(item);
            CutterConnectionFactory.port_number = 8080;
            await Root(app);
        }
    }

    [Fact]
    public async Task A_custom_material_setting_is_saved_from_prepare_project()
    {
        await TestHost.App;
        File.Delete(Path.Combine(FileSystem.AppDataDirectory, "CustomSettings.json")); // no custom setting of an earlier test
        // false asks for a cut project rather than a print.
        var app = await Show<PrepareProjectPopup>(new() { ["ForPrintingKey"] = false });
        try
        {
            var prepare = (PrepareProjectViewModel)app.CurrentPage.BindingContext;
            // The material list loads asynchronously after the page is shown.
            await TestHost.Until(() => prepare.CraftingMaterialItems?.Count > 0);
            await app.InvokeAsync(() =>
            {
                // Apply first moves past the mat step. Customize is awaited inside InvokeAsync, so
                // its popup is open when this returns.
                prepare.ApplyPrepareProjectCommand.Execute(null);
                prepare.OnMaterialTypeItemCommand(prepare.CraftingMaterialItems.First(m => m.Key == "cardboard"));
                return ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)prepare.CustomizeCommand).ExecuteAsync(null);
            });
            var popups = TestHost.Get<IPopupNavigation>();
            // The custom settings popup is the last one on the Mopups stack.
            var settings = Assert.IsType<CustomSettings>(popups.PopupStack.Last()).ViewModel;
            await TestHost.Until(() => settings.SelectedTool != null);
            // The name is built from the chosen material, and 800 is the force it starts with for
            // cardboard.
            Assert.Equal(("Custom - Cardboard", 800), (settings.CustomSettingName, settings.CuttingForce));
            settings.CuttingForce = 900;
            await app.InvokeAsync(() => settings.SaveCommand.ExecuteAsync(null));
            // Saving closes the popup.
            Assert.DoesNotContain(popups.PopupStack, p => p is CustomSettings);
            var saved = Assert.Single(await TestHost.Get<ICraftingMaterialsService>().ReadFromClipDataFile<CraftingMaterialItem>());
            // The saved key is the setting name in lower case, filed under the "custom-settings"
            // family.
            Assert.Equal(("custom - cardboard", "custom-settings", 900, "Blade_60"), (saved.Key, saved.FamilyKey, saved.CutForce, saved.SelectedTool));
            // The list refreshes asynchronously after the save.
            await TestHost.Until(() => prepare.CraftingMaterialItems.Any(m => m.Key == saved.Key)); // prepare project lists it
        }
        finally
        {
            await Root(app);
        }
    }

    [Fact]
    public async Task Prepare_capture_lists_the_mats_and_applies_the_one_chosen()
    {
        // The capture page opens set for the landscape 24" x 12" mat.
        var app = await Show<CaptureMatPage>(new() { [PrepareCaptureViewModel.ForCapturingKey] = CraftingMatItem.keyMat24InchBy12InchLandscape });
        try
        {
            var capture = (CaptureMatViewModel)app.CurrentPage.BindingContext;
            await app.InvokeAsync(() => TestHost.Press(capture.ChangeMat));
            await TestHost.Until(() => app.CurrentPage is PrepareCapturePopup);
            var prepare = (PrepareCaptureViewModel)app.CurrentPage.BindingContext;
            // All four mats are offered, with the page's current mat preselected.
            Assert.Equal(4, prepare.CraftingMatItems.Count);
            Assert.Equal(CraftingMatItem.keyMat24InchBy12InchLandscape, prepare.SelectedCraftingMat.CraftingMat.Key);
            await app.InvokeAsync(() => { prepare.CraftingMatChanged.Execute(prepare.CraftingMatItems.Single(m => m.CraftingMat.Key == CraftingMatItem.keyMat12InchBy12Inch)); return 0; });
            await app.InvokeAsync(() => TestHost.Press(prepare.ApplyPrepareCaptureCommand));
            await TestHost.Until(() => app.CurrentPage is CaptureMatPage);
            // Returning from the popup hands the chosen mat back to the capture page.
            Assert.Equal(CraftingMatItem.keyMat12InchBy12Inch, capture.MatKey);
        }
        finally
        {
            await Root(app);
        }
    }

    [Fact]
    public async Task A_captured_mat_opens_on_the_canvas_with_its_guide_over_the_whole_mat()
    {
        var app = await Show<CaptureMatPage>(new() { [PrepareCaptureViewModel.ForCapturingKey] = CraftingMatItem.keyMat24InchBy12InchLandscape });
        try
        {
            var capture = (CaptureMatViewModel)app.CurrentPage.BindingContext;
            // The photo is portrait (900 x 1800) while the mat is landscape.
            using var photo = new SkiaSharp.SKBitmap(900, 1800); // the phone held upright over the mat
            photo.Erase(SkiaSharp.SKColors.SkyBlue);
            await capture.ProcessCapturedImage(SkiaSharp.SKImage.FromBitmap(photo).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90).AsStream()); // what the page does with the camera's photo
            await app.InvokeAsync(() => { capture.ProcessMat.Execute(null); return 0; });
            await TestHost.Until(() => app.CurrentPage is CraftingMachineCanvasPage);
            // The canvas gets the document through the navigation parameters.
            var document = (ICraftingDocument)TestHost.Get<INavigationService>().GetParameters()["CraftingDocument"];
            var guide = Assert.Single(document.Elements.OfType<RasterImageElement>());
            var bounds = guide.getElementBounds().Value;
            // The landscape 24" x 12" mat is 609.6 mm wide and 304.8 mm high.
            Assert.Equal((CraftingUsage.guide, 609.6f, 304.8f), (guide.Usage, document.WidthInMm, document.HeightInMm));
            // Values are rounded to 0.1 mm because the scaled float bounds are not exact.
            Assert.Equal((0, 0, 609.6, 304.8), (Math.Round(bounds.Left, 1), Math.Round(bounds.Top, 1), Math.Round(bounds.Right, 1), Math.Round(bounds.Bottom, 1)));
        }
        finally
        {
            await Root(app);
        }
    }
}
