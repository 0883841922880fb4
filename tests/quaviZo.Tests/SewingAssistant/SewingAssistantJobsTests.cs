/*
 * Tests of the sewing assistant on its packaged database, each starting from a fresh
 * RecordingHost: the database install and upgrade, the machine list and QR selection, fabric and
 * technique steps, parts, accessories and stitches, lessons, FAQs, navigation, the HTML step
 * converters and settings. Machine selections and lesson progress stay in storage from one host to
 * the next, so the tests that depend on them reset them first. Some steps run on UI threads
 * through UiThread, as pages do. Screen size and display settings changed for phone cases are
 * restored in finally blocks.
 */
using System.Formats.Tar;
using System.Globalization;
using System.Text;
using MauiHost;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Converters;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views;
using quasaBex.SewingAssistant.Views.ContentViews;
using ZXing.Net.Maui.Controls;

namespace quaviZo.Tests.SewingAssistant;

public class SewingAssistantJobsTests
{
    /// <summary>
    /// Ids of two machines in the packaged data; the computerized one also has the fabrics, parts,
    /// lessons and FAQs used below.
    /// </summary>
    const string Computerized = "68027682", Mechanical = "68027376";

    [Fact]
    public async Task Database_NewInstallCopiesPackageRows_AndUpgradeMergesThem()
    {
        var host = new RecordingHost();
        var machines = host.Get<IMachineRepository>();
        // A new install copies the package's four machines and records version 1 for the Machine
        // table.
        Assert.Equal(4, (await machines.GetAll()).Count);
        Assert.Equal(1, (await host.Get<ITableVersionsRepository>().GetByTableName("Machine")).VersionNumber);

        // A local database older than the package: its machine rows differ and the user selected one.
        var local = (await machines.GetMachineByID(Mechanical));
        // Changes the local row the way an older install would differ and marks it selected by the
        // user.
        local.Name = "Renamed";
        local.Selected = 1;
        await machines.UpdateMachine(local);
        // A row that the package does not have.
        await machines.AddMachine(new Machine { ID = "gone", Name = "Gone", Description = "", Image = "" });
        var version = await host.Get<ITableVersionsRepository>().GetByTableName("Machine");
        // Version 0 makes the local Machine table older than the package's, so the upgrade merges
        // the rows.
        version.VersionNumber = 0;
        await host.Get<ITableVersionsRepository>().UpdateTableVersion(version);

        // The images are current, so the upgrade has no image download to wait for (it retries for 90 s).
        Directory.CreateDirectory(quasaBex.SewingAssistant.Constants.SewingAssistantImageFolderPath);
        host.Get<ISettingsService>().IsImageUpdateNeeded = false;
        // The image version row may be missing; when it exists, version 99 keeps it ahead of the
        // package.
        if (await host.Get<ITableVersionsRepository>().GetByTableName("SewingAssistantImages") is { } images)
        {
            images.VersionNumber = 99;
            await host.Get<ITableVersionsRepository>().UpdateTableVersion(images);
        }
        await host.Get<IDatabaseSetup>().UpgradeTablesIfNecessary();

        var merged = await machines.GetMachineByID(Mechanical);
        // The merge restores the package's name for the machine.
        Assert.Equal("Sample Mechanical 2", merged.Name);
        // The user's selection survives the merge.
        Assert.Equal(1, merged.Selected);
        // A row that is not in the package is removed.
        Assert.Null(await machines.GetMachineByID("gone"));
    }

    [Fact]
    public async Task MachineList_FilterAddSelect_AndQrSelection()
    {
        var host = new RecordingHost();
        // No machine added yet (another test may have added one).
        foreach (var added in await host.Get<IMachineRepository>().GetSelectedMachines())
        {
            added.Selected = 0;
            await host.Get<IMachineRepository>().UpdateMachine(added);
        }
        var vm = host.Get<MachineListViewModel>();
        // The list loads in the background.
        await TestHost.Until(() => !vm.IsLoading);
        Assert.Equal(4, vm.MachineList.Count);

        await vm.FilterMachineCommand.ExecuteAsync("Maker B");
        // The filter "Maker B" leaves only the serger.
        Assert.Equal(new[] { "Sample Serger 3" }, vm.MachineData.Select(m => m.Name));

        vm.Select.Execute(vm.MachineList.Single(m => m.ID == Mechanical));
        await vm.AddMachineCommand.ExecuteAsync(null);
        Assert.Equal(Mechanical, host.Get<ISettingsService>().SelectedMachineId);
        // Adding the machine stores its id in settings, and it is then the only selected machine
        // in the repository.
        Assert.Equal(new[] { Mechanical }, (await host.Get<IMachineRepository>().GetSelectedMachines()).Select(m => m.ID));

        var qr = host.Get<QRScannerViewModel>();
        // A QR payload is JSON with the machine's id; a known id leads to QRMachineSelectionPage
        // with that machine as a parameter.
        await qr.GetMachineAsync($"{{\"id\":\"{Computerized}\"}}", new CameraBarcodeReaderView());
        Assert.Equal("QRMachineSelectionPage", host.Navigations.Last().Page);
        Assert.Equal(Computerized, ((Machine)host.Navigations.Last().Parameters["QueriedMachine"]).ID);

        var codes = new List<int>();
        // Each failure code is recorded, and 50 ms later SetResponse(true) is called, off the
        // handler's own call.
        qr.ScanFailed += (s, e) => { codes.Add(e.ErrorCode); _ = Task.Delay(50).ContinueWith(_ => qr.SetResponse(true)); };
        await qr.GetMachineAsync("{\"id\":\"unknown\"}", new CameraBarcodeReaderView());
        // An unknown id raises exactly one failure, MachineNotFound.
        Assert.Equal(new[] { QRScanningFailedErrorCode.MachineNotFound }, codes);
    }

    [Fact]
    public async Task AssistantHome_FabricThenTechnique_AndMachineResources()
    {
        var host = new RecordingHost();
        host.Get<ISettingsService>().SelectedMachineId = Computerized;
        var sewing = host.Get<SewingAssistantViewModel>();
        // LoadFabrics returns how many fabrics it loaded.
        Assert.Equal(2, await sewing.LoadFabrics(Computerized));
        sewing.SelectedFabric = sewing.Fabrics.Single(f => f.ID == "WovenMedium");
        // Choosing a fabric loads its techniques in the background.
        await TestHost.Until(() => sewing.Techniques.Count == 2);
        sewing.SelectedTechnique = sewing.Techniques.Single(t => t.ID == "T1");
        // Choosing a technique loads its step in the background.
        await TestHost.Until(() => sewing.Step != null);
        Assert.Equal("Sew 1.5 cm from the edge.", sewing.Step);
        // The accessory settings of technique T1, in order.
        Assert.Equal(new[] { "A", "2.5" }, sewing.AccessoriesSettings.Select(a => a.Value));

        var parts = host.Get<PartsViewModel>();
        // The model SC1 has two parts; the first is selected after loading.
        Assert.Equal(2, await parts.LoadDataAsync(Computerized, "SC1"));
        Assert.Equal("Spool pin", parts.SelectedPart.Name);
        parts.NextBtnTapped();
        Assert.Equal("Hand wheel", parts.SelectedPart.Name);
        parts.PrevBtnTapped();
        Assert.Equal("Spool pin", parts.SelectedPart.Name);

        Assert.Equal(2, await host.Get<AccessoriesViewModel>().LoadAccessories(Computerized, "SC1"));
        var stitches = host.Get<StitchesViewModel>();
        Assert.Equal(2, await stitches.LoadStitches(Computerized, "SC1"));
        // Moving from the first stitch selects the second, Zigzag.
        stitches.ShowNextResourceItem();
        Assert.Equal("Zigzag", stitches.SelectedResourceItem.Name);
    }

    [Fact]
    public async Task Parts_LoadedAgain_StartAtTheFirstPart()
    {
        var parts = new RecordingHost().Get<PartsViewModel>();
        Assert.Equal(2, await parts.LoadDataAsync(Computerized, "SC1"));
        parts.NextBtnTapped();
        // The parts loaded again (the home page appears again): Next goes on from the first part.
        Assert.Equal(2, await parts.LoadDataAsync(Computerized, "SC1"));
        parts.NextBtnTapped();
        // So one Next reaches the second part rather than running past the end.
        Assert.Equal("Hand wheel", parts.SelectedPart.Name);
    }

    [Fact]
    public async Task Home_OpensAProjectInTheReader_WithItsJosLoaded()
    {
        var host = new RecordingHost();
        // The project's .jos in the reader's download cache.
        var jos = Path.Combine(Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "project-reader-jos-cache")).FullName, "SA1.jos");
        using (var tar = new TarWriter(File.Create(jos), TarEntryFormat.Pax))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "project.xml")
                { DataStream = new MemoryStream(Encoding.UTF8.GetBytes("<project identifier=\"SA1\"><abstract xml:lang=\"en\" id=\"a1\">A pillow</abstract></project>")) });

        await host.Get<HomePageViewModel>().OpenProjectFileCommand.ExecuteAsync(new Project { ID = "SA1", Name = "Pillow", Machine = Computerized });

        Assert.Equal("A pillow", host.Get<IProjectInformationProvider>().GetAbstract(null).AbstractText);
        var (_, page, parameters) = host.Navigations.Last();
        Assert.Equal("ProjectReaderPage", page);
        // The reader page gets the project id and the selected machine as parameters.
        Assert.Equal(("SA1", Computerized), (parameters["ProjectNumber"], parameters["SelectedMachine"]));
    }

    [Fact]
    public async Task ProjectDetails_LoadsALessonsSteps_AndDoneClosesThem()
    {
        var host = new RecordingHost();
        var details = host.Get<CategoryProjectDetailsViewModel>();
        // The same parameters the page receives on navigation: lesson L1 on the GetStarted tab.
        await details.OnNavigatedTo(new() { { "ProjectID", "L1" }, { "SelectedTab", "GetStarted" } });
        Assert.Equal("Threading", details.ProjectHeading);
        Assert.Equal("Follow the thread guides.", Assert.Single(details.LearningSteps).Steps);
        await details.LearningDoneCommand.ExecuteAsync(null);
        // Done closes the modal page.
        Assert.Equal("PopModalAsync", host.Navigations.Last().Call);
    }

    [Fact]
    public async Task Video_TappedOpensThePlayer()
    {
        var host = new RecordingHost();
        await UiThread.Current.InvokeAsync(async () =>
        {
            // Shell navigation has to run on the UI thread.
            await Shell.Current.GoToAsync("//DummyRootPage"); // from the app's root, whatever an earlier test left open
            host.Get<SewingTechniqueViewModel>().VideoTappedCommand.Execute("https://video.example/a.mp4");
            await TestHost.Until(() => Shell.Current.Navigation.NavigationStack.LastOrDefault() is MediaView);
            // The player is popped again so later tests start from a clean stack.
            await Shell.Current.Navigation.PopAsync();
        });
    }

    [Fact]
    public async Task AdvancedFeatures_TappedCategoryCard_SelectsItsCategory()
    {
        var host = new RecordingHost();
        var features = host.Get<AdvancedFeatureViewModel>();
        var category = new ProjectCategory { MachineID = Computerized, CategoryID = "Embroidery", Name = "Embroidery" };
        await UiThread.Current.InvokeAsync(() =>
        {
            // The category list is the CollectionView bound to the view model's categories.
            var list = host.Get<AdvancedFeatureCategoryView>().GetVisualTreeDescendants().OfType<CollectionView>().Single(c => c.ItemsSource == features.ProjectCategories);
            // A card is built from the list's own item template and bound to the category, as the
            // list would do.
            var card = (Grid)list.ItemTemplate.CreateContent();
            card.BindingContext = category;
            // The tap goes to the card's first child, where the tap handling sits.
            TestHost.Tap((View)card.Children[0]);
            return 0;
        });
        await TestHost.Until(() => features.SelectedProjectCategory == category && category.IsSelected);
    }

    // Skipping the walkthrough leads to the machine list until a machine is added, then to the home page.
    [Theory]
    [InlineData(false, "MachineListPage")]
    [InlineData(true, "HomePage")]
    public async Task Walkthrough_SkipGoesToMachineListOrHome(bool machineAdded, string page)
    {
        var host = new RecordingHost();
        var machines = host.Get<IMachineRepository>();
        foreach (var machine in await machines.GetAll())
        {
            // With machineAdded, only the computerized machine is selected; otherwise none is.
            machine.Selected = machineAdded && machine.ID == Computerized ? 1 : 0;
            await machines.UpdateMachine(machine);
        }
        await host.Get<WalkthroughViewModel>().SkipCommand.ExecuteAsync(null);
        // The first navigation that names a page is where the skip led.
        Assert.Equal(page, host.Navigations.First(n => n.Page != null).Page);
    }

    [Fact]
    public async Task SubscriptionPopup_OpensThePlansPage()
    {
        var popup = new RecordingHost().Get<SubscriptionPopupViewModel>();
        await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)popup.Openurl).ExecuteAsync(null);
        // The command opens the popup's Link through the launcher.
        Assert.Equal(popup.Link, HeadlessPlatform.Launcher.Opened.Last());
    }

    [Fact]
    public async Task Faq_SearchAndOpenAnEntry()
    {
        var host = new RecordingHost();
        host.Get<ISettingsService>().SelectedMachineId = Computerized;
        var faq = host.Get<FAQViewModel>();
        // On the UI thread, as the page loads and searches (the load's own search is posted there).
        await UiThread.Current.InvokeAsync(async () =>
        {
            // Two FAQs for the machine; the search for "thread" leaves only "Thread breaks".
            Assert.Equal(2, await faq.LoadFAQs(Computerized));
            await faq.PerformSearch("thread");
            var entry = Assert.Single(faq.FAQs);
            Assert.Equal("Thread breaks", entry.Name);
            await faq.TapFAQItemCommand.ExecuteAsync(entry);
            // Tapping an entry makes it the current FAQ and marks it selected.
            Assert.Same(entry, faq.CurrentFAQ);
            Assert.True(entry.IsSelected);
        });
    }

    [Fact]
    public async Task Lessons_MarkDoneAndReadProgressBack()
    {
        var host = new RecordingHost();
        var learning = host.Get<ILearningRepository>();
        // The machine's lesson completion flags, ordered by step number.
        async Task<bool[]> Progress() => (await learning.GetLearningDetailsByMachineID(Computerized)).OrderBy(l => l.StepNumber).Select(l => l.Completed).ToArray();
        // As on a new install: no machine selected when the page opens, no lesson done.
        host.Get<ISettingsService>().SelectedMachineId = "";
        // All lessons are set back to not done.
        foreach (var lesson in await learning.GetLearningDetailsByMachineID(Computerized))
            await learning.UpdateCompletionStatus(Computerized, lesson.LearningID, false);
        // The view model is made while no machine is selected; the machine is set just after.
        var lessons = host.Get<GetStartedViewModel>();
        host.Get<ISettingsService>().SelectedMachineId = Computerized;
        Assert.Equal(2, await lessons.LoadLessons(Computerized));
        // Moving the carousel to the second lesson marks it done; the first stays not done.
        lessons.CarouselPosition = 1;
        await TestHost.Until(async () => (await Progress())[1]);
        Assert.Equal(new[] { false, true }, await Progress());
    }

    [Fact]
    public async Task Lesson_TappedOnAPhone_OpensItsCarousel()
    {
        var host = new RecordingHost();
        host.Get<ISettingsService>().SelectedMachineId = Computerized;
        var lessons = host.Get<GetStartedViewModel>();
        Assert.Equal(2, await lessons.LoadLessons(Computerized));
        var screen = HeadlessPlatform.Display.MainDisplayInfo;
        // A 390 by 844 portrait screen counts as a phone.
        HeadlessPlatform.Display.MainDisplayInfo = new(390, 844, 1, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        try { await lessons.TapLearnItemCommand.ExecuteAsync(lessons.LearningDetails[1]); }
        finally { HeadlessPlatform.Display.MainDisplayInfo = screen; }

        var (_, page, parameters) = host.Navigations.Last();
        Assert.Equal("GettingStartedCarousal", page);
        // The navigation's parameters are handed to the host, so the carousel page made next
        // receives them.
        host.Parameters = new(parameters);
        // Made on the UI thread, as Shell makes it: its bindings then update it there only.
        var carousel = (GettingStartedCarousalViewModel)(await UiThread.Current.InvokeAsync(() => host.Get<GettingStartedCarousal>())).BindingContext;
        // The second of two lessons shows as "02 / 02"; its heading arrives after the page number.
        await TestHost.Until(() => carousel.CarouselPageNo == "02 / 02" && carousel.CarouselHeading != null);
        Assert.Equal(lessons.LearningDetails[1].Name, carousel.CarouselHeading);
    }

    // On a phone's screen a lesson's and a technique's step pages and an FAQ answer still open with their
    // stylesheet (fonts, dark mode), so the closing tags after the step have their openings.
    [Fact]
    public void StepPages_OnAPhone_HaveTheirStylesheet()
    {
        _ = new RecordingHost();
        var screen = HeadlessPlatform.Display.MainDisplayInfo;
        HeadlessPlatform.Display.MainDisplayInfo = new(390, 844, 1, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        try
        {
            // All three converters are checked alike under the phone-sized screen.
            foreach (var converter in new IValueConverter[] { new StepToHTMLConverter(), new TechniqueStepToHTMLConverter(), new FAQDetailsToHTMLConverter() })
            {
                var page = (string)converter.Convert("<p>Thread the needle.</p>", typeof(string), null, CultureInfo.InvariantCulture);
                Assert.StartsWith("<html><body>", page);
                Assert.Contains("@media (prefers-color-scheme: dark)", page);
                // The step's HTML closes the stylesheet's wrapper div, the body and the page.
                Assert.EndsWith("<p>Thread the needle.</p></div></body></html>", page);
            }
        }
        finally { HeadlessPlatform.Display.MainDisplayInfo = screen; }
    }

    [Fact]
    public async Task Settings_StartPageAndSelectedMachineKeptInPreferences()
    {
        var host = new RecordingHost();
        await host.Get<SewingAssistantOnboardingViewModel>().SkipCommand.ExecuteAsync(null);
        host.Get<ISettingsService>().SelectedMachineId = Computerized;

        // A new SettingsService over the default preferences reads back the start page and the
        // machine, so both are stored in preferences.
        var again = new SettingsService(Preferences.Default);
        Assert.Equal("MachineListPage", again.StartPage);
        Assert.Equal(Computerized, again.SelectedMachineId);
    }
}
