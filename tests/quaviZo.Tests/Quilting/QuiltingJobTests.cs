using System.Reflection;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using MauiHost;
using Mopups.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.Views;
using quasaBex.Quilting.Views.Controls;
using quasaBex.Quilting.Views.Popup;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace quaviZo.Tests.Quilting;

public class QuiltingJobTests
{
    /// <summary>
    /// Saves a copy of the first preset quilt under the given name, optionally changed, and returns
    /// the saved file's path.
    /// </summary>
    static async Task<string> SaveQuiltAsync(IServiceProvider services, string name, Action<QuiltProjectFile> change = null)
    {
        // Later asserts count on this preset's 3 x 4 blocks of 10 (12 blocks, 12 triangle pairs).
        var file = services.GetRequiredService<IQuiltLayoutService>().GetPresetQuilts()[0];
        file.Header.ProjectName = name;
        change?.Invoke(file);
        return await services.GetRequiredService<IRecentsService>().SaveAsync(file);
    }

    [Fact]
    public async Task Home_lists_recent_quilts_opens_one_in_the_canvas_and_deletes_one()
    {
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            var pathA = await SaveQuiltAsync(app.Services, "Home A");
            // The delay makes B the later save. Recents are listed newest first, giving B before
            // A.
            await Task.Delay(20);
            await SaveQuiltAsync(app.Services, "Home B");
            var home = app.Services.GetRequiredService<QuiltingHomePageViewModel>();

            await home.LoadRecentQuiltsAsync();
            // Other tests save into the same recents, so only the names starting "Home" are
            // compared.
            var names = home.RecentQuilts.Select(q => q.ProjectName).Where(n => n.StartsWith("Home")).ToList();
            Assert.Equal(["Home B", "Home A"], names);

            home.SelectRecentQuilt(home.RecentQuilts.Single(q => q.ProjectName == "Home A"));
            await home.OpenRecentQuiltInCanvasCommand.ExecuteAsync(null);
            var canvas = Assert.IsType<CanvasPageViewModel>(Assert.IsType<QuiltingCanvasPage>(Shell.Current.CurrentPage).BindingContext);
            // GetData loads the opened file into the view model before its name and areas are
            // read.
            canvas.GetData();
            Assert.Equal("Home A", canvas.QuiltProjectName);
            Assert.Equal(12, canvas.QuiltProjectData.QuiltAreas.Count(a => a.Type == QuiltAreaItemType.Block));

            // This deletes the selected quilt, A: its file goes, it leaves the list and nothing
            // stays selected.
            await home.DeleteSelectedQuiltCommand.ExecuteAsync(null);
            Assert.False(File.Exists(pathA));
            Assert.DoesNotContain(home.RecentQuilts, q => q.ProjectName == "Home A");
            Assert.Null(home.SelectedRecentQuiltSource);
        });
    }

    [Fact]
    public async Task Canvas_builds_and_draws_the_quilt()
    {
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            var vm = app.Services.GetRequiredService<CanvasPageViewModel>();
            vm.GetData();

            // Template: the first one (3 x 4 blocks of 10 with a border of 2).
            var templates = app.Services.GetRequiredService<QuiltTemplatesPopupViewModel>();
            // This hands the popup the callback that applies the chosen preset to the canvas.
            templates.UpdatePresetSelection(vm.ApplyPresetQuilt, vm.ProjectFile.Layout);
            templates.SelectedQuiltAsyncCommand.Execute(templates.QuiltLayouts[0]);
            await templates.ConfirmPreQuiltCommand.ExecuteAsync(null);
            Assert.Equal((3, 4), (vm.ProjectFile.Layout.Columns, vm.ProjectFile.Layout.Rows));

            // Width 44 = 2 x 2 border + 4 blocks of 10; the unit becomes centimetres.
            vm.QuiltWidth = 44;
            vm.WidthDimensionChangedCommand.Execute(new DimensionChangedArgument());
            vm.ChangeUnitCommand.Execute(new ViewOptions("Centimeter", 2, "en"));
            Assert.Equal(4, vm.ProjectFile.Layout.Columns);
            Assert.Equal(MeasurementUnits.Centimeter, vm.Units);

            // Block design, then a fabric for the first block.
            var hst = app.Services.GetRequiredService<IQuiltBlockDesignService>().GetBlockDesigns().Single(b => b.QuiltBlock.Id == "hst");
            await vm.BlockItemSelectedCommand.ExecuteAsync(hst);
            // The chosen design is applied to every block area, not just a selected one.
            Assert.All(vm.QuiltProjectData.QuiltAreas.Where(a => a.Type == QuiltAreaItemType.Block), a => Assert.Equal("hst", a.Block.QuiltBlock.Id));
            // The first touchable item is the area at QuiltAreas[0], which is where the fabric
            // lands.
            vm.SetSelectedQuiltArea(vm.TouchableItems[0]);
            await vm.EditFabricCommand.ExecuteAsync(new Fabric { Name = "Red", Color = "#FF0000" });
            Assert.Equal("#FF0000", vm.QuiltProjectData.QuiltAreas[0].Fabric.Color);

            // Sashing of 1 and a border of 3, applied from the border popup.
            HeadlessPlatform.AnswerAlert = request => request.Arguments is Microsoft.Maui.Controls.Internals.ActionSheetArguments ? "Apply" : HeadlessPlatform.Dismissed(request);
            vm.IsModifySashingEnabled = true;
            vm.SashingWidth = 1;
            vm.BorderWidth = 3;
            await vm.BorderWidthTappedCommand.ExecuteAsync(null);
            HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed;
            // Each sashing strip is 1 across its narrow side, whichever way it runs.
            Assert.All(vm.QuiltProjectData.QuiltAreas.Where(a => a.Type == QuiltAreaItemType.Sashing), a => Assert.Equal(1, Math.Min(a.Rect.Width, a.Rect.Height)));
            Assert.Equal(3, vm.QuiltProjectData.QuiltAreas.First(a => a.Type == QuiltAreaItemType.Border).Rect.Height);

            // The second block turned 180° and flipped horizontally (together: mirrored vertically).
            var second = vm.TouchableItems[1];
            // The rotate and flip commands act on the selected block design and area, so both are
            // set first.
            vm.SelectedBlockDesignInstance = vm.QuiltBlockList[0];
            vm.QuiltBlockList[0].IsSelected = true;
            vm.SetSelectedQuiltArea(second);
            await vm.RotateSelectedBlockDesignCommand.ExecuteAsync(null);
            await vm.FlipSelectedBlocksCommand.ExecuteAsync(FlipMode.Horizontal);
            var placement = vm.QuiltProjectData.QuiltAreas[1].Placement;
            Assert.Equal((180, true), (placement.Rotation, placement.FlipHorizontal));

            // Drawn: the red block, and the triangle of the turned block at its lower left.
            var page = new QuiltingCanvasPage(vm);
            var view = page.FindByName<SKCanvasView>("CanvasView");
            view.WidthRequest = 600;
            view.HeightRequest = 400;
            view.InvalidateSurface();
            using var bitmap = view.Snapshot();
            // The pixel math assumes the quilt is scaled to fit 600 x 400 less this padding on
            // every side, then centred.
            float padding = (float)(vm.MenuButtonHeight * DeviceDisplay.Current.MainDisplayInfo.Density * 2);
            var size = vm.QuiltProjectData.ProjectLayout.Dimensions;
            float scale = (float)Math.Min((600 - 2 * padding) / size.Width, (400 - 2 * padding) / size.Height);
            float left = (float)(600 - scale * size.Width) / 2, top = (float)(400 - scale * size.Height) / 2;
            // fx and fy are fractions of the area's width and height. y grows downward, so .75 is
            // the lower part.
            SKColor At(QuiltArea area, float fx, float fy) => bitmap.GetPixel((int)(left + scale * (area.Rect.Left + fx * area.Rect.Width)), (int)(top + scale * (area.Rect.Top + fy * area.Rect.Height)));
            var red = At(vm.QuiltProjectData.QuiltAreas[0], .5f, .5f);
            Assert.True(red.Red > 200 && red.Green < 40, red.ToString());
            var turned = vm.QuiltProjectData.QuiltAreas[1];
            Assert.True(At(turned, .25f, .75f).Green < 80, At(turned, .25f, .75f).ToString());
            Assert.True(At(turned, .75f, .25f).Green > 200, At(turned, .75f, .25f).ToString());
        });
    }

    [Fact]
    public async Task Project_overview_lists_the_blocks_and_their_pieces()
    {
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            var hst = app.Services.GetRequiredService<IQuiltBlockDesignService>().GetBlockDesigns().Single(b => b.QuiltBlock.Id == "hst");
            // The half-square triangle design is added and sashing shown, so the overview has
            // blocks, sashing and border to list.
            var path = await SaveQuiltAsync(app.Services, "Overview", f => { f.BlockDesigns.Add(hst); f.Layout.ShowSashing = true; });

            await app.Services.GetRequiredService<INavigationService>().NavigateAsync(nameof(QuiltingProjectOverview), new() { [CanvasPageViewModel.QuiltFilePathParameter] = path });
            var overview = Assert.IsType<QuiltingProjectOverviewViewModel>(Assert.IsType<QuiltingProjectOverview>(Shell.Current.CurrentPage).BindingContext);

            var instructions = overview.PrintInstructions.BlockInstructions;
            var blocks = instructions.Single(i => i.QuiltAreaType == QuiltAreaItemType.Block);
            // 12 block instances come from the preset's 3 x 4 layout.
            Assert.Equal(("Half-square triangle", 12), (blocks.StitchingInstruction.Instruction.Title, blocks.BlockInstace));
            Assert.Equal(2, blocks.Patches.Count);
            // Each block gives two triangles of 10 x 10.
            Assert.All(blocks.Patches, p => Assert.Equal((quasaBex.Quilting.Helpers.PatchShape.Triangle, 10f, 10f), (p.FabricYardage.Shape.Type, p.FabricYardage.Shape.Width, p.FabricYardage.Shape.Height)));
            // 2 vertical sashing strips over the whole height and 3 x 3 short ones between them; 4 border strips in two sizes.
            Assert.Equal([2, 9], instructions.Single(i => i.QuiltAreaType == QuiltAreaItemType.Sashing).Patches.Select(p => p.Count));
            Assert.Equal([2, 2], instructions.Single(i => i.QuiltAreaType == QuiltAreaItemType.Border).Patches.Select(p => p.Count));
        });
    }

    [Fact]
    public async Task Pieces_that_fit_the_mat_become_cut_documents_for_the_crafting_project()
    {
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            var hst = app.Services.GetRequiredService<IQuiltBlockDesignService>().GetBlockDesigns().Single(b => b.QuiltBlock.Id == "hst");
            var path = await SaveQuiltAsync(app.Services, "Crafting", f => f.BlockDesigns.Add(hst));
            var navigation = app.Services.GetRequiredService<INavigationService>();
            await navigation.NavigateAsync(nameof(SendToCraftingOverview), new() { [CanvasPageViewModel.QuiltFilePathParameter] = path });
            var overview = Assert.IsType<SendToCraftingOverviewViewModel>(Shell.Current.CurrentPage.BindingContext);

            // 12" x 24" mat: the 10" triangles fit, the 34" and 52" border strips do not.
            overview.MatSelectionChangedCommand.Execute(overview.MatTypeItemSource[1]);
            var blocks = overview.SendToCraftingPieces.Single(p => p.QuiltAreaType == QuiltAreaItemType.Block);
            Assert.False(blocks.IsNotFitOnMat);
            Assert.True(overview.SendToCraftingPieces.Single(p => p.QuiltAreaType == QuiltAreaItemType.Border).IsNotFitOnMat);
            overview.IsSelectAllChecked = true;
            overview.SelectAllPatchesCommand.Execute(null);
            await overview.NextCommand.ExecuteAsync(null);

            // 2 x 12 triangles of 254 mm, two per mat: 12 documents (batches).
            var preview = Assert.IsType<SendToCraftingPreviewViewModel>(Shell.Current.CurrentPage.BindingContext);
            // 10 in = 254 mm. 12 blocks x 2 triangles = 24 pieces; at two per mat that makes 12
            // documents.
            Assert.Equal(12, preview.CraftingDocumentsCount);
            Assert.Equal(Enumerable.Range(1, 12), preview.CraftingDocuments.Select(d => d.BatchId));
            Assert.All(preview.CraftingDocuments, d =>
            {
                Assert.Equal(2, d.Elements.Count());
                var bounds = d.Elements.Select(e => CraftingDocumentNS.CraftingExtensions.getElementBounds(e).Value).ToList();
                // Compared to one decimal place.
                Assert.All(bounds, b => Assert.Equal(254, b.Width, 1));
                // 304.8 and 609.6 mm are the 12 and 24 inch sides of the mat.
                Assert.All(bounds, b => Assert.True(b.Right <= 304.8f && b.Bottom <= 609.6f, b.ToString()));
            });

            await preview.SendToCraftingCommand.ExecuteAsync(null);
            var animation = Assert.IsType<SendToCraftingAnimationPageViewModel>(Shell.Current.CurrentPage.BindingContext);
            // Forward, it opens the crafting project of the quilt with the documents (recorded here: shown, that page
            // would go on to ask for a cutting machine).
            var recorded = new RecordingHost();
            var handOver = recorded.Get<SendToCraftingAnimationPageViewModel>();
            await handOver.OnNavigatedTo(animation.Parameters);
            handOver.PerformNavigation();
            var (_, route, parameters) = recorded.Navigations.Last();
            Assert.Equal(SendToCraftingAnimationPageViewModel.CraftingProjectRoute, route);
            Assert.Equal(preview.CraftingDocuments, Assert.IsType<List<CraftingDocumentNS.ICraftingDocument>>(parameters[SendToCraftingAnimationPageViewModel.DocumentsParameter]));
            // The shown page goes on by itself after its slide (and the page it opens presses the app's click filter): waited out.
            await TestHost.Until(() => Shell.Current.CurrentPage is not SendToCraftingAnimationPage);
            await Task.Delay(1100);
            await Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"); // where a new install lands, for the next test
        });
    }

    /// <summary>A size card whose limits are bound after its value (the fabric photo's scale) shows that value, 100 mm.</summary>
    [Fact]
    public async Task A_size_card_bound_before_its_limits_shows_its_value()
    {
        var app = await TestHost.App;
        // The page is built and read on the UI thread.
        var text = await app.InvokeAsync(() => app.Services.GetRequiredService<Cyvarix.FabricStash.Views.FabricStashImageEditPage>()
            .FindByName<DimensionsCard>("ScaleDimensionEntry").FindByName<Entry>("DimensionEntry").Text);
        // Formatted with the current culture, as the entry formats it. In the invariant culture
        // this is "100.00".
        Assert.Equal(100d.ToString("F2"), text);
    }

    [Fact]
    public async Task A_quilt_laid_out_in_centimetres_from_the_quilting_tile_is_saved_and_cut_in_centimetres()
    {
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            // The quilting tile of the home (its view model marks the session logged in: undone for the other tests).
            bool loggedIn = Preferences.Default.ContainsKey(SewnetHomePageViewModel.LoggedIn);
            var sewnetHome = app.Services.GetRequiredService<SewnetHomePageViewModel>();
            if (!loggedIn)
                Preferences.Default.Remove(SewnetHomePageViewModel.LoggedIn);
            await ((IAsyncRelayCommand<SewnetSpaceModel>)sewnetHome.GoToSewnetSpace).ExecuteAsync(sewnetHome.SewnetSpaces.Single(s => s.Image == FontIcons.Quilt_app_48));
            await ((QuiltingHomePageViewModel)Assert.IsType<QuiltingHomePage>(Shell.Current.CurrentPage).BindingContext).NewQuiltCommand.ExecuteAsync(null);
            var page = Assert.IsType<QuiltingCanvasPage>(Shell.Current.CurrentPage);
            var vm = (CanvasPageViewModel)page.BindingContext;
            vm.GetData(); // as its first paint does
            var popups = app.Services.GetRequiredService<IPopupNavigation>();
            // Clicks the side menu button bound to that MenuButtons value. Single throws if there
            // is none or more than one.
            void Press(MenuButtons button) => ((IButtonController)page.FindByName<VerticalStackLayout>("SideMenu").Children.OfType<SideMenuButton>()
                .Single(b => ((MenuItemGroup)b.BindingContext).IconParameter == button)).SendClicked();
            void Tap(View view) => TestHost.Tap(view);

            // The lap quilt template (sashing 1, border 2), centimetres, then 36 x 47 typed into the size cards: 3 x 4 blocks.
            Press(MenuButtons.Templates);
            var templates = (QuiltTemplatesPopupViewModel)popups.PopupStack.Last().BindingContext;
            templates.SelectedQuiltAsyncCommand.Execute(templates.QuiltLayouts.Single(l => l.QuiltName == "Lap quilt"));
            await templates.ConfirmPreQuiltCommand.ExecuteAsync(null);
            Tap((View)page.GetVisualTreeDescendants().OfType<QuiltDetailsView>().Single().FindByName<VerticalStackLayout>("UnitsView").Children.Single(r => ((ViewOptions)((View)r).BindingContext).Name == "Centimeter"));
            // Zip pairs the first card with "36" and the second with "47". Any further card is
            // left alone.
            foreach (var (card, size) in page.GetVisualTreeDescendants().OfType<DimensionsCard>().Zip(["36", "47"]))
            {
                var entry = card.FindByName<Entry>("DimensionEntry");
                ((IView)entry).IsFocused = true;
                entry.Text = size;
                ((IView)entry).IsFocused = false;
            }
            // 36 = 2 x 2 border + 3 x 10 blocks + 2 x 1 sashing. 47 = 4 + 4 x 10 + 3 x 1.
            Assert.Equal((3, 4, 36d, 47d, MeasurementUnits.Centimeter), (vm.ProjectFile.Layout.Columns, vm.ProjectFile.Layout.Rows, vm.QuiltWidth, vm.QuiltHeight, vm.Units));

            // The four-patch tile of the block design popup, then OK.
            Press(MenuButtons.BlockDesign);
            await TestHost.Until(() => popups.PopupStack.LastOrDefault() is QuiltBlockDesignLayout); // above any popup an earlier test left
            var blockPopup = (QuiltBlockDesignLayout)popups.PopupStack.Last();
            var tiles = blockPopup.FindByName<FlexLayout>("QuiltBlocksItemsLayout").Children.Cast<Grid>().ToList();
            // The block design popup shows three designs.
            Assert.Equal(3, tiles.Count);
            Tap((View)tiles.Single(t => ((QuiltBlockItem)t.BindingContext).QuiltBlock.Id == "four-patch").Children[0]);
            ((IButtonController)blockPopup.GetVisualTreeDescendants().OfType<Button>().Single(b => b.AutomationId == "AutomationId_QuiltBlock_OK")).SendClicked();
            await TestHost.Until(() => !popups.PopupStack.Contains(blockPopup));
            Assert.All(vm.QuiltProjectData.QuiltAreas.Where(a => a.Type == QuiltAreaItemType.Block), a => Assert.Equal("four-patch", a.Block.QuiltBlock.Id));

            // Saved with centimetres in its header; Home goes back to the quilting home.
            vm.QuiltProjectName = "Centimetre quilt";
            Press(MenuButtons.Save);
            // The save runs on its own, so the test polls until the file exists.
            await TestHost.Until(() => File.Exists(vm.QuiltFilePath ?? ""));
            var saved = await app.Services.GetRequiredService<IRecentsService>().LoadAsync(vm.QuiltFilePath);
            Assert.Equal((MeasurementUnits.Centimeter, 36d, 47d), (saved.Header.MeasurementUnits, saved.Layout.Width, saved.Layout.Height));
            Press(MenuButtons.Home);
            await TestHost.Until(() => Shell.Current.CurrentPage is QuiltingHomePage);

            // Send to crafting: the four-patch squares of 5 cm are cut at 50 mm.
            await app.Services.GetRequiredService<INavigationService>().NavigateAsync(nameof(SendToCraftingOverview), new() { [CanvasPageViewModel.QuiltFilePathParameter] = vm.QuiltFilePath });
            var overview = Assert.IsType<SendToCraftingOverviewViewModel>(Shell.Current.CurrentPage.BindingContext);
            var blocks = overview.SendToCraftingPieces.Single(p => p.QuiltAreaType == QuiltAreaItemType.Block);
            blocks.IsChecked = true;
            await overview.NextCommand.ExecuteAsync(null);
            var preview = Assert.IsType<SendToCraftingPreviewViewModel>(Shell.Current.CurrentPage.BindingContext);
            var bounds = preview.CraftingDocuments.SelectMany(d => d.Elements).Select(e => CraftingDocumentNS.CraftingExtensions.getElementBounds(e).Value).ToList();
            // 4 squares per four-patch x 12 blocks = 48 pieces.
            Assert.Equal(4 * 12, bounds.Count);
            // A 10 cm block's four squares are 5 cm each, cut at 50 mm and not converted from
            // inches.
            Assert.All(bounds, b => Assert.Equal((50, 50), (b.Width, b.Height)));
            await Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"); // where a new install lands, for the next test
        });
    }
}
