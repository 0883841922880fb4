/*
 * Drives the crafting view models through whole user jobs: canvas editing, image and PDF import,
 * project preparation, sending to a cutter, machine management, received and vault files, and app
 * start. Each test resolves view models from a RecordingHost: its Parameters are handed to them,
 * and its Navigations record where they go, so results are read from navigation parameters. Cutter
 * tests start a CutterMachine on a local port and point the static
 * CutterConnectionFactory.port_number at it, setting it back in finally. Tests that answer alerts
 * reset HeadlessPlatform.AnswerAlert the same way. The Cutter collection keeps xUnit from running
 * these in parallel with other tests of that collection.
 */
using System.Text;
using System.Windows.Input;
using CraftingDocumentNS;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using CutterStandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using MauiHost;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>The jobs of the crafting view models, each resolved from the services the app registers (navigation recorded).</summary>
[Collection("Cutter")]
public class ViewModelJobTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own host, parameters and
    /// navigation record.
    /// </summary>
    readonly RecordingHost _host = new();

    /// <summary>
    /// A 10 by 10 closed square with its left edge at x and top at 0, e.g. Square(15) spans 15 to
    /// 25; its colour matches the MaterialColor in the cutter settings below.
    /// </summary>
    static ICraftingDocumentElement Square(float x) => ElementFactory.CreateCutPathWithSvgPathData($"M{x},0 L{x + 10},0 L{x + 10},10 L{x},10 Z", new CraftingDocumentRGB { r = 170, g = 129, b = 172 });

    // The send-to-cutter popup over a connection to the stand-in, with a cut40 blade on the given mat, at its tools page.
    async Task<SendToCutterPopupPageViewModel> SendToCutter(ICraftingDocumentElement[] elements, string matName, string matKey, string materialSize, float width, float height)
    {
        var doc = CraftingDocumentNS.CraftingDocument.Create();
        doc.Insert(elements, null);
        // The new document, a TCP connection and fixed settings become the popup's parameters; mat
        // and material get the same width and height, and blade, force and speed limits are the
        // same for every cutter test.
        _host.Parameters = new() { ["CraftingDocument"] = doc, [SendToCutterPopupPageViewModel.CutterConnectionKey] = await CutterConnectionFactory.MakeTCPIPConnection("127.0.0.1", 2000),
            [nameof(SendToCutterSettings)] = new SendToCutterSettings { MaterialColor = Color.FromRgb(170, 129, 172), MatName = matName, MatKey = matKey, MaterialSize = materialSize,
                MatSizeWidthInMm = width, MatSizeHeightInMm = height, MaterialSizeWidthInMm = width, MaterialSizeHeightInMm = height, BladeKey = "cut40", CutForce = 10, CutSpeed = 10, MaxForce = 33, MaxSpeed = 10, MinSpeed = 1, MinForce = 1, AllowCut = "true" } };
        var vm = _host.Get<SendToCutterPopupPageViewModel>();
        // InitializeAsync is not awaited; the helper waits instead until the popup reaches its
        // insert-tools page, where every caller starts.
        vm.InitializeAsync();
        await TestHost.Until(() => vm.VisiblePage == SendToCutterPage.InsertTools);
        return vm;
    }

    [Fact]
    public async Task Canvas_shape_text_group_multiply_align_undo_path_type_and_ccm_round_trip()
    {
        var vm = _host.Get<CraftingMachineCanvasPageViewModel>();
        vm.CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
        var doc = vm.CraftingDocument;
        doc.Insert([Square(0)], null);
        doc.AddLettering("TEXT", new LetteringProperties(), new PathProperties(), new CraftingDocumentRGB());
        Assert.Equal(2, doc.RootElement.Children.Count());

        // Grouping both leaves one root child; undo must restore the two and redo regroup them,
        // each reporting success.
        doc.SetSelectedAll();
        vm.GroupCommand.Execute(null);
        Assert.Single(doc.RootElement.Children);
        Assert.True(doc.ApplyUndo());
        Assert.Equal(2, doc.RootElement.Children.Count());
        Assert.True(doc.ApplyRedo());
        Assert.Single(doc.RootElement.Children);

        doc.SetSelectedAll();
        vm.ShowApplyButton = true; // what the page sets on a selection
        // Multiply is applied as the panel does it: select the horizontal item, set two repeats,
        // then apply.
        var horizontal = vm.MultiplyPanelItemSource.First(i => i.ItemClassID == "MultiplyHorizontal");
        vm.MultiplyPanelSelectedCommand.Execute(horizontal);
        vm.HorizontalRepeats = 2;
        vm.ApplyMultiplyCommand.Execute(horizontal);
        Assert.True(doc.RootElement.Children.Count() > 1);
        doc.SetSelectedAll();
        doc.AlignLeft();
        // Each child's left edge must equal the smallest left edge, compared to two decimal
        // places.
        Assert.All(doc.RootElement.Children, e => Assert.Equal(doc.RootElement.Children.Min(x => x.getElementBounds().Value.Left), e.getElementBounds().Value.Left, 2));

        // A new square at 50 is selected alone and switched to the pen path type through the view
        // model's path-type list.
        doc.Insert([Square(50)], null);
        var path = doc.Elements.OfType<ICraftingDocumentPathElement>().Last();
        doc.SetSelectedElement((ICraftingDocumentElement)path, false);
        vm.SelectedCraftingPathItem = vm.CraftingPathItemSource.First(p => p.Key == CraftingPathType.pen);
        vm.CraftingPathTypeChanged.Execute(null);
        Assert.Contains(doc.Elements.OfType<ICraftingDocumentPathElement>(), p => p.PathType == CraftingPathType.pen);

        var file = Path.Combine(FileSystem.AppDataDirectory, "round-trip.ccm");
        // The document is written as CCM text and reopened through OpenFileService, whose
        // navigation carries the loaded document as CraftingDocument; the element count must
        // survive the trip.
        await File.WriteAllTextAsync(file, doc.SaveCCM());
        await new OpenFileService(_host.Get<quasaBex.App.Shared.Services.INavigationService>(), _host.Get<quasaBex.App.Shared.Services.IPageDialogService>(), _host.Get<ICraftingLastUsedColors>(), _host.Get<II18n>())
            .OpenCCMInCanvas(file, "round-trip", FileSystem.AppDataDirectory, null);
        var opened = (ICraftingDocument)_host.Navigations.Last().Parameters["CraftingDocument"];
        Assert.Equal(doc.Elements.Count(), opened.Elements.Count());
    }

    [Fact]
    public void Two_selected_paths_can_get_a_border()
    {
        var vm = _host.Get<CraftingMachineCanvasPageViewModel>();
        vm.CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
        vm.CraftingDocument.Insert([Square(0), Square(20)], null);
        vm.CraftingDocument.SetSelectedAll();
        // Two separate squares, 0 to 10 and 20 to 30, both selected; the edit panel is populated
        // for a multiple selection before CanAddBorder is read.
        vm.PopulateEditPanelTabs(CraftingSelectionEnum.Multiple, MultipleSelectionStateEnum.Multiple);
        Assert.True(vm.CanAddBorder);
    }

    [Fact]
    public async Task Png_through_the_wizard_reaches_the_canvas_and_a_pdf_page_imports()
    {
        // A 40 by 40 white bitmap with a black 20 by 20 square from 10 to 30 on both axes, encoded
        // as PNG for the wizard.
        using var bitmap = new SkiaSharp.SKBitmap(40, 40);
        bitmap.Erase(SkiaSharp.SKColors.White);
        using (var canvas = new SkiaSharp.SKCanvas(bitmap)) canvas.DrawRect(10, 10, 20, 20, new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Black });
        var png = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();

        // The wizard reads name, path, bytes and file type from these parameters.
        _host.Parameters = new() { ["FileName"] = "square", ["FilePath"] = "square.png", ["FileBytes"] = png, ["Type"] = InsertImageFileType.PNG };
        var wizard = _host.Get<InsertImagePageViewModel>();
        wizard.InitializeProperties();
        wizard.Image = wizard.TransformedImage = SkiaSharp.SKImage.FromEncodedData(png); // what the page does when it loads the bitmap
        wizard.SelectedRadioButton = SelectedInsertImageEnum.RemoveBackground;
        wizard.RemoveBackgroundCommand.Execute(null);
        // Background removal runs asynchronously; it is done once TransformedImage is a different
        // image from the loaded one.
        await TestHost.Until(() => wizard.TransformedImage != wizard.Image);
        wizard.ApplyInsertImage.Execute(null);
        // Applying navigates with an InsertImageResult parameter; the last such navigation carries
        // the image.
        await TestHost.Until(() => _host.Navigations.Any(n => n.Parameters?.ContainsKey("InsertImageResult") == true));
        var result = (InsertImageResult)_host.Navigations.Last(n => n.Parameters?.ContainsKey("InsertImageResult") == true).Parameters["InsertImageResult"];
        Assert.NotNull(result.Image);

        var pdfFile = MakePdf();
        // The PDF is given by path alone, without bytes; the wait ends on either a finished parse
        // or ErrorDuringParsing, and the assertion then rules out the error.
        _host.Parameters = new() { ["FileName"] = "page", ["FilePath"] = pdfFile, ["Type"] = InsertImageFileType.PDF };
        var pdf = _host.Get<InsertImagePageViewModel>();
        pdf.InitializeProperties();
        await TestHost.Until(() => pdf.IsParsingFinished() || pdf.ErrorDuringParsing);
        Assert.False(pdf.ErrorDuringParsing);
        // The PDF must convert to exactly one page whose text contains a path element.
        Assert.Contains("<path", Assert.Single(pdf.getConvertedPages()).ToString());
    }

    static string MakePdf()
    {
        // An A4 page with one stroked 100 by 100 rectangle at (50, 50), written to the app data
        // folder so the wizard can read it by path.
        var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
        var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
        page.SetStrokeColor(0, 0, 0);
        page.DrawRectangle(new UglyToad.PdfPig.Core.PdfPoint(50, 50), 100, 100);
        var file = Path.Combine(FileSystem.AppDataDirectory, "page.pdf");
        File.WriteAllBytes(file, builder.Build());
        return file;
    }

    [Fact]
    public async Task Prepare_project_chooses_mat_and_material_and_lays_the_document_out_on_the_mat()
    {
        // 12 inches is 304.8 mm, the material's size on both sides; printing and the capture mat
        // are both turned off.
        _host.Parameters = new() { ["ForPrintingKey"] = false, ["CraftingMaterialColorSettings"] = new CraftingMaterialColorSettings("12-inch-by-12-inch") { MaterialSizeWidthInMm = 304.8f, MaterialSizeHeightInMm = 304.8f },
            [PrepareProjectViewModel.HasCaptureMat] = false };
        var prepare = _host.Get<PrepareProjectViewModel>();
        await prepare.Initialize();
        // Apply is pressed after the mat choice and again after the first active material is
        // picked; across both presses exactly one navigation must carry the project result.
        prepare.SelectedCraftingMat = prepare.CraftingMatItems.First(m => m.CraftingMat.Key == CraftingMatItem.keyMat12InchBy12Inch);
        prepare.ApplyPrepareProjectCommand.Execute(null);
        prepare.OnMaterialTypeItemCommand(prepare.CraftingMaterialItems.First(m => m.IsActive));
        prepare.ApplyPrepareProjectCommand.Execute(null);
        await TestHost.Until(() => _host.Navigations.Any(n => n.Parameters?.ContainsKey(PrepareProjectViewModel.ProjectResultKey) == true));
        var applied = Assert.Single(_host.Navigations, n => n.Parameters?.ContainsKey(PrepareProjectViewModel.ProjectResultKey) == true);

        var doc = CraftingDocumentNS.CraftingDocument.Create();
        // A square spanning 400 to 410 lies past the 304.8 mm mat, so the project view model must
        // move it for every right edge to end within 304.8.
        doc.Insert([Square(400)], null);
        // The canvas hands the result on to the CraftingProject page.
        _host.Parameters = new() { ["OriginalCraftingDocument"] = doc, ["CraftingMaterialColorSettings"] = applied.Parameters[PrepareProjectViewModel.ProjectResultKey],
            [PrepareProjectViewModel.CustomSettingsKey] = applied.Parameters[PrepareProjectViewModel.CustomSettingsKey] };
        // The mat key chosen on the prepare page must come back as the project's selected mat.
        var project = _host.Get<CraftingProjectViewModel>();
        await project.InitializeAsync();
        Assert.Equal(CraftingMatItem.keyMat12InchBy12Inch, project.SelectedCraftingMat.Key);
        Assert.All(project.CurrentCraftingDocument.Elements, e => Assert.True(e.getElementBounds().Value.Right <= 304.8f));
    }

    [Fact]
    public async Task Send_to_cutter_connects_sends_starts_pauses_resumes_cancels_and_shows_a_blade_error()
    {
        using var machine = new CutterMachine(0).Start();
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            (machine.MatIn, machine.BytesPerTick) = (true, 1); // about a minute of cutting
            // Twelve squares at 15-unit steps, spanning 0 to 175, on a 12 by 12 mat.
            var vm = await SendToCutter(Enumerable.Range(0, 12).Select(i => Square(i * 15)).ToArray(), "12\" x 12\"", CraftingMatItem.keyMat12InchBy12Inch, "12\" x 12\"", 304.8f, 304.8f);
            await TestHost.Press(vm.StartCommand);
            // Sending is complete once the machine has received every byte it announced.
            await TestHost.Until(() => machine.Announced > 0 && machine.Received == machine.Announced);
            // Start, pause, resume: the button's label follows the machine's reported state.
            var label = vm.StartButtonText;
            vm.StartPauseResumeCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Busy && vm.StartButtonText != label);
            label = vm.StartButtonText;
            vm.StartPauseResumeCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Paused && vm.StartButtonText != label);
            vm.StartPauseResumeCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Busy && vm.ProcessingProgressValue > 0);
            // A blade error raised by the machine must bring up the BladeErrorModal popup.
            machine.ReportBladeError();
            await TestHost.Until(() => _host.Get<Mopups.Interfaces.IPopupNavigation>().PopupStack.Any(p => p is Cyvarix.Crafting.Views.Modals.BladeErrorModal));
            HeadlessPlatform.AnswerAlert = request => true; // yes, cancel the cut
            // Closing asks whether to cancel the cut; with every alert answered true the machine
            // must return to Idle.
            vm.CloseSendToCutterCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Idle);
        }
        finally
        {
            HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed;
            // port_number is static, so it is set back after the test however it ended.
            CutterConnectionFactory.port_number = 8080;
        }
    }

    [Fact]
    public async Task A_test_cut_in_the_top_right_corner_of_a_24_by_12_mat_takes_the_right_calibration()
    {
        using var machine = new CutterMachine(0) { MatIn = true }.Start();
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            // One square on a 24 by 12 portrait mat, with the material given as 304.8 by 609.6 mm.
            var vm = await SendToCutter([Square(0)], "24\" x 12\" Portrait", CraftingMatItem.keyMat24InchBy12InchPortrait, "12\" x 24\"", 304.8f, 609.6f);
            var popups = _host.Get<Mopups.Interfaces.IPopupNavigation>();
            // Not awaited: the test must get to the popup this command opens in order to answer
            // it.
            _ = TestHost.App.Result.InvokeAsync(() => vm.TestCutCommand.ExecuteAsync(null));
            await TestHost.Until(() => popups.PopupStack.LastOrDefault() is Cyvarix.Crafting.Views.SendToCutter.TestCutPopUp);
            var popup = (Cyvarix.Crafting.Views.SendToCutter.TestCutPopUp)popups.PopupStack.Last();
            // Tapping the TopRightF view picks the top-right corner and OK confirms; the expected
            // move and cut are then looked for in the plotter text the machine received.
            await TestHost.App.Result.InvokeAsync(() => { TestHost.Tap(popup.FindByName<View>("TopRightF")); popup.ViewModel.BtnOk.Execute(null); return 0; });
            // The square's top edge starts 320 + 180 units in from the 12192-unit width, plus the 24" x 12" mat's right calibration, 180.
            await TestHost.Until(() => machine.Plt.Contains("U0,11872 D0,11872"));
        }
        finally
        {
            CutterConnectionFactory.port_number = 8080;
        }
    }

    [Fact]
    public async Task Machine_added_by_ip_renamed_deleted_with_firmware_version_and_language()
    {
        using var machine = new CutterMachine(0).Start();
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            var machines = _host.Get<ICraftingMachinesService>();
            var connect = _host.Get<NewConnectionViewModel>();
            // Initialisation is not awaited; the wait below watches VisiblePage leave Unknown.
            connect.InitializeAsync();
            await TestHost.Until(() => connect.VisiblePage != NewConnectionPage.Unknown);
            var next = (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)connect.NextPageCommand;
            // The wizard is walked as a user would: the manual-IP page, the four address fields,
            // then the save page.
            await next.ExecuteAsync(NewConnectionPage.EnterIPManually);
            (connect.IpAddressPartOne, connect.IpAddressPartTwo, connect.IpAddressPartThree, connect.IpAddressPartFour) = ("127", "0", "0", "1");
            await next.ExecuteAsync(NewConnectionPage.SaveMachine);
            Assert.Equal(NewConnectionPage.SaveMachine, connect.VisiblePage);
            connect.ApplyNewConnectionCommand.Execute(null);
            // Applying saves the machine; it is found by the MAC address the local machine
            // reports.
            await TestHost.Until(() => machines.Machines.Any(m => m.MacAddress == machine.Mac));

            var manage = _host.Get<ManageMachinesViewModel>();
            manage.GetAvailableMachines();
            // Selecting the machine first gives the rename and delete dialogs their
            // SelectedMachineItem.
            manage.MachineItemTappedCmd.Execute(manage.Machines.Single(m => m.MacAddress == machine.Mac));
            // Rename and delete each open a dialog page bound to its own view model, as the app's pages are.
            async Task<ManageMachinesViewModel> Dialog(ICommand open, string page)
            {
                // Opening records a navigation to the dialog page; a new view model then receives
                // that navigation's parameters through OnNavigatedTo.
                open.Execute(null);
                Assert.Equal(page, _host.Navigations.Last().Page);
                var dialog = _host.Get<ManageMachinesViewModel>();
                await dialog.OnNavigatedTo(new(_host.Navigations.Last().Parameters));
                return dialog;
            }
            var rename = await Dialog(manage.RenameMachineCommand, "RenameMachineView");
            // The name ends in a newline, which completing the edit must drop to leave Studio.
            rename.MachineName = "Studio\n";
            rename.MachineNameEditCompleted.Execute(null);
            rename.CloseRenameDialogCmd.Execute(1);
            Assert.Equal("Studio", machines.Machines.Single(m => m.MacAddress == machine.Mac).DisplayName);

            // Machine info is fetched for the renamed item; its software version must match the
            // machine's, and the machine must have been sent BD:50.
            var (status, info) = await machines.CollectMachineInfo(rename.SelectedMachineItem);
            Assert.Equal(CraftingMachinesInfoStatus.ok, status);
            Assert.Equal(machine.SoftwareVersion, info[CraftingMachinesInfoType.softwareVersion]);
            Assert.Contains("BD:50", machine.Commands); // its languages asked; their names come from the firmware server

            (await Dialog(manage.DeleteMachineCommand, "DeleteMachineConfirmationView")).CloseRenameDialogCmd.Execute(2);
            await TestHost.Until(() => !machines.Machines.Any(m => m.MacAddress == machine.Mac));
        }
        finally
        {
            CutterConnectionFactory.port_number = 8080;
        }
    }

    /// <summary>A ccm received from the hub that cannot be opened: its failure alert tells of a newer version only when
    /// the file is one.</summary>
    [Theory]
    [InlineData("2.0", true)]
    [InlineData("one", false)] // a version that is no number: a bad file
    public async Task A_received_ccm_that_fails_to_open_is_called_newer_only_when_it_is(string version, bool newer)
    {
        // An empty document saved as CCM with its version attribute rewritten, to 2.0 or to one.
        var ccm = CraftingDocumentNS.CraftingDocument.Create().SaveCCM().Replace("version=\"1.0\"", $"version=\"{version}\"");
        HeadlessPlatform.AnswerAlert = request => true; // yes, accept the file
        try
        {
            await Task.Delay(1100); // past the app's double-click filter, which the accept question passes
            var seen = HeadlessPlatform.Alerts.Count;
            _host.Get<CraftingMachineHomePageViewModel>().HandleQuasaBexDesign(Encoding.UTF8.GetBytes(ccm), QuasaBexDataType.ccm, "received.ccm");
            // Two alerts follow: the accept question, then the failure at index seen + 1.
            await TestHost.Until(() => HeadlessPlatform.Alerts.Count >= seen + 2);
            var failed = HeadlessPlatform.Alerts[seen + 1];
            Assert.Contains("received.ccm", failed.Title);
            // A newer numeric version must give the localized newer-version message; otherwise the
            // failure alert has no message.
            Assert.Equal(newer ? _host.Get<II18n>().GetString2(Cyvarix.Crafting.LanguageKeys.crafting_file_is_newer_ccm, "File is a newer version of ccm which cannot be loaded") : null, failed.Message);
        }
        finally
        {
            HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed;
        }
    }

    [Fact]
    public void Home_and_canvas_page_coach_marks_come_from_the_walk_through_service()
    {
        // The home page has four coach marks; the canvas page needs only to have some.
        Assert.Equal(4, _host.Get<CraftingMachineHomePageViewModel>().GetCoachmarksDataSource().Count);
        Assert.NotEmpty(_host.Get<CraftingMachineCanvasPageViewModel>().GetCoachmarksDataSource());
    }

    /// <summary>A vault whose download fails (answers only that call).</summary>
    public class FailingDownload : System.Reflection.DispatchProxy
    {
        /// <summary>
        /// Every call, whatever the method, gets this same finished task holding false twice and
        /// the file name twice.
        /// </summary>
        protected override object Invoke(System.Reflection.MethodInfo method, object[] args) => Task.FromResult((false, false, "missing.ccm", "missing.ccm"));
    }

    [Fact]
    public async Task A_vault_file_that_fails_to_download_stops_at_its_alert()
    {
        var i18n = _host.Get<II18n>();
        // Looks only at alerts after the count taken before the action, matching them by localized
        // message.
        bool Shown(int seen, Cyvarix.Crafting.LanguageKeys key) => HeadlessPlatform.Alerts.Skip(seen).Any(a => a.Message == i18n.GetString2(key, ""));
        // The service is built from the host's services, with the failing proxy supplied for
        // IVaultFileService.
        var service = ActivatorUtilities.CreateInstance<FilesCommonActionsService>(_host.Services, System.Reflection.DispatchProxy.Create<IVaultFileService, FailingDownload>());
        var seen = HeadlessPlatform.Alerts.Count;
        await TestHost.App.Result.InvokeAsync(() => { service.DownloadRemote(new Cyvarix.Crafting.ViewModels.VaultLibrary.FileCardViewModel { FileId = "missing" }); return 0; });
        await TestHost.Until(() => Shown(seen, Cyvarix.Crafting.LanguageKeys.crafting_machine_vault_page_cannot_download_file));
        // The UI thread is let settle so any later alert would have appeared before the cache
        // alert is ruled out.
        await TestHost.App.Result.WaitUntilSettledAsync(TimeSpan.Zero, TimeSpan.FromSeconds(5)); // the rest of its work, on the UI thread
        Assert.False(Shown(seen, Cyvarix.Crafting.LanguageKeys.crafting_machine_vault_page_cannot_cache_file));
    }

    [Fact]
    public async Task Start_without_session_token_goes_to_the_login_intro()
    {
        // With onboarding marked as seen and no session token stored, the loading page must go to
        // the login intro.
        _host.Get<ISettingsService>().IsOnboardingVisited = true;
        _host.Get<ISecureStorage>().Remove("SessionToken");
        var vm = _host.Get<LoadingPageViewModel>();
        await vm.OnNavigatedToCommand.ExecuteAsync(null);
        Assert.Equal("LoginIntroPage", _host.Navigations.Last().Page);
    }
}
