using System.Text;
using CraftingDocumentNS;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using CutterStandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>The jobs of the crafting view models, each built with the services the app registers (navigation recorded).
/// Written while Cyvarix.Crafting did not compile yet: not run so far.</summary>
public class ViewModelJobTests
{
    readonly RecordingHost _host = new();

    /// <summary>A view model made from the host's services plus the crafting services the app's MauiProgram registers beside them.</summary>
    T Vm<T>(params object[] extra)
    {
        var sp = _host.Services;
        object Make<TImpl>() => ActivatorUtilities.CreateInstance<TImpl>(sp);
        var vault2 = ActivatorUtilities.CreateInstance<Vault2API>(sp, Make<VaultApiSetup>());
        object[] crafting = [Make<CraftingLastUsedColors>(), Make<ZeroCon>(), Make<CraftingSamplesOrShapesService>(), Make<LibSodiumService>(),
            Make<QuasaBexCryptKeyService>(), ActivatorUtilities.CreateInstance<VaultSynchronizeService>(sp, vault2), vault2, Make<AppColorsWrapperService>(),
            new QuasaBexMessageReceiver(sp.GetRequiredService<ISecureStorage>(), sp.GetRequiredService<IApi>(), new ApiConfig(sp.GetRequiredService<IPreferences>()), sp.GetRequiredService<quasaBex.App.Shared.Services.DataStorageService>())];
        return ActivatorUtilities.CreateInstance<T>(sp, [.. extra, .. crafting]);
    }

    static ICraftingDocumentElement Square(float x) => ElementFactory.CreateCutPathWithSvgPathData($"M{x},0 L{x + 10},0 L{x + 10},10 L{x},10 Z", new CraftingDocumentRGB { r = 170, g = 129, b = 172 });

    [Fact]
    public async Task Job1_canvas_shape_text_group_multiply_align_undo_path_type_and_ccm_round_trip()
    {
        var vm = Vm<CraftingMachineCanvasPageViewModel>();
        vm.CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
        var doc = vm.CraftingDocument;
        doc.Insert([Square(0)], null);
        doc.AddLettering("TEXT", new LetteringProperties(), new PathProperties(), new CraftingDocumentRGB());
        Assert.Equal(2, doc.Elements.Count());

        doc.SetSelectedAll();
        vm.GroupCommand.Execute(null);
        Assert.Single(doc.Elements);
        Assert.True(doc.ApplyUndo());
        Assert.Equal(2, doc.Elements.Count());
        Assert.True(doc.ApplyRedo());
        Assert.Single(doc.Elements);

        doc.SetSelectedAll();
        Assert.True(doc.SetSelectedForMultiply());
        doc.UpdateMultiplyState(true, MultiplyActionEnum.Horizontal, MultiplyActionEnum.None);
        Assert.True(doc.ApplyMultiply());
        doc.SetSelectedAll();
        doc.AlignLeft();
        Assert.All(doc.Elements, e => Assert.Equal(doc.Elements.Min(x => x.getElementBounds().Value.Left), e.getElementBounds().Value.Left, 2));

        doc.Insert([Square(50)], null);
        var path = doc.Elements.OfType<ICraftingDocumentPathElement>().Last();
        doc.SetSelectedElement((ICraftingDocumentElement)path, false);
        vm.SelectedCraftingPathItem = vm.CraftingPathItemSource.First(p => p.Key == CraftingPathType.pen);
        vm.CraftingPathTypeChanged.Execute(null);
        Assert.Equal(CraftingPathType.pen, path.PathType);

        var file = Path.Combine(FileSystem.AppDataDirectory, "job1.ccm");
        await File.WriteAllTextAsync(file, doc.SaveCCM());
        await new OpenFileService(_host.Get<quasaBex.App.Shared.Services.INavigationService>(), null, ActivatorUtilities.CreateInstance<CraftingLastUsedColors>(_host.Services), _host.Get<II18n>())
            .OpenCCMInCanvas(file, "job1", FileSystem.AppDataDirectory, null);
        var opened = (ICraftingDocument)_host.Navigations.Last().Parameters["CraftingDocument"];
        Assert.Equal(doc.Elements.Count(), opened.Elements.Count());
    }

    [Fact]
    public async Task Job2_png_through_the_wizard_reaches_the_canvas_and_a_pdf_page_imports()
    {
        using var bitmap = new SkiaSharp.SKBitmap(40, 40);
        bitmap.Erase(SkiaSharp.SKColors.White);
        using (var canvas = new SkiaSharp.SKCanvas(bitmap)) canvas.DrawRect(10, 10, 20, 20, new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Black });
        var png = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();

        var wizard = Vm<InsertImagePageViewModel>(ParamsNav.For(_host, new() { ["FileName"] = "square", ["FilePath"] = "square.png", ["FileBytes"] = png, ["Type"] = InsertImageFileType.PNG }));
        wizard.InitializeProperties();
        wizard.SelectedRadioButton = SelectedInsertImageEnum.RemoveBackground;
        wizard.RemoveBackgroundCommand.Execute(null);
        wizard.ApplyInsertImage.Execute(null);
        await TestHost.Until(() => _host.Navigations.Any(n => n.Parameters?.ContainsKey("InsertImageResult") == true));
        var result = (InsertImageResult)_host.Navigations.Last(n => n.Parameters?.ContainsKey("InsertImageResult") == true).Parameters["InsertImageResult"];
        Assert.NotNull(result.Image);

        var pdf = Vm<InsertImagePageViewModel>(ParamsNav.For(_host, new() { ["FileName"] = "page", ["FilePath"] = MakePdf(), ["Type"] = InsertImageFileType.PDF }));
        pdf.InitializeProperties();
        Assert.NotEmpty(pdf.getConvertedPages());
    }

    static string MakePdf()
    {
        var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
        var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
        page.DrawRectangle(new UglyToad.PdfPig.Core.PdfPoint(50, 50), 100, 100);
        var file = Path.Combine(FileSystem.AppDataDirectory, "page.pdf");
        File.WriteAllBytes(file, builder.Build());
        return file;
    }

    [Fact]
    public async Task Job3_prepare_project_chooses_mat_and_material_and_lays_the_document_out_on_the_mat()
    {
        var prepare = Vm<PrepareProjectViewModel>();
        await prepare.Initialize();
        prepare.SelectedCraftingMat = prepare.CraftingMatItems.First(m => m.CraftingMat.Key == CraftingMatItem.keyMat12InchBy12Inch);
        prepare.ApplyPrepareProjectCommand.Execute(null);
        var applied = Assert.Single(_host.Navigations, n => n.Parameters?.ContainsKey(PrepareProjectViewModel.ProjectResultKey) == true);

        var project = Vm<CraftingProjectViewModel>();
        var doc = CraftingDocumentNS.CraftingDocument.Create();
        doc.Insert([Square(400)], null);
        project.OriginalCraftingDocument = doc;
        await project.OnNavigatedTo(new(applied.Parameters) { [PrepareProjectViewModel.MatResultKey] = prepare.SelectedCraftingMat.CraftingMat });
        Assert.Equal(CraftingMatItem.keyMat12InchBy12Inch, project.SelectedCraftingMat.Key);
        Assert.All(project.CurrentCraftingDocument.Elements, e => Assert.True(e.getElementBounds().Value.Right <= 304.8f));
    }

    [Fact]
    public async Task Job4_send_to_cutter_connects_sends_starts_pauses_resumes_cancels_and_shows_a_blade_error()
    {
        using var machine = new CutterMachine(0).Start();
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            machine.MatIn = true;
            var vm = Vm<SendToCutterPopupPageViewModel>();
            var doc = CraftingDocumentNS.CraftingDocument.Create();
            doc.Insert([Square(0)], null);
            SendToCutterPopupPageViewModel.CutterCraftingDocument = doc;
            vm.CutterConnection = await CutterConnectionFactory.MakeTCPIPConnection("127.0.0.1", 2000);
            vm.InitializeAsync();
            vm.StartCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Busy);
            vm.StartPauseResumeCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Paused);
            vm.StartPauseResumeCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Busy && vm.SendingProgressValue > 0);
            machine.ReportBladeError();
            await TestHost.Until(() => _host.Get<Mopups.Interfaces.IPopupNavigation>().PopupStack.Any(p => p is Cyvarix.Crafting.Views.Modals.BladeErrorModal));
            vm.CloseSendToCutterCommand.Execute(null);
            await TestHost.Until(() => machine.State == MachineState.Idle);
        }
        finally
        {
            CutterConnectionFactory.port_number = 8080;
        }
    }

    [Fact]
    public async Task Job5_machine_added_by_ip_renamed_deleted_with_firmware_version_and_language()
    {
        using var machine = new CutterMachine(0).Start();
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            var machines = _host.Get<ICraftingMachinesService>();
            var connect = Vm<NewConnectionViewModel>();
            connect.InitializeAsync();
            (connect.IpAddressPartOne, connect.IpAddressPartTwo, connect.IpAddressPartThree, connect.IpAddressPartFour) = ("127", "0", "0", "1");
            connect.ContinueCommand.Execute(null);
            await TestHost.Until(() => connect.ApplyNewConnectionCommand.CanExecute(null));
            connect.ApplyNewConnectionCommand.Execute(null);
            await TestHost.Until(() => machines.Machines.Any(m => m.MacAddress == machine.Mac));

            var manage = Vm<ManageMachinesViewModel>();
            manage.InitializeAsync();
            await TestHost.Until(() => manage.Machines.Any(m => m.MacAddress == machine.Mac));
            manage.SelectedMachineItem = manage.Machines.Single(m => m.MacAddress == machine.Mac);
            manage.SelectedMachineItem.MachineName = "Studio";
            manage.MachineNameEditCompleted.Execute(null);
            Assert.Equal("Studio", machines.Machines.Single(m => m.MacAddress == machine.Mac).MachineName);

            var (status, info) = await machines.CollectMachineInfo(manage.SelectedMachineItem);
            Assert.Equal(CraftingMachinesInfoStatus.ok, status);
            Assert.Equal(machine.SoftwareVersion, info[CraftingMachinesInfoType.softwareVersion]);
            Assert.True(info.ContainsKey(CraftingMachinesInfoType.machineLanguages));

            manage.DeleteMachineCommand.Execute(null);
            await TestHost.Until(() => !machines.Machines.Any(m => m.MacAddress == machine.Mac));
        }
        finally
        {
            CutterConnectionFactory.port_number = 8080;
        }
    }

    [Fact]
    public async Task Job6_start_without_session_token_goes_to_the_login_intro()
    {
        _host.Get<ISettingsService>().IsOnboardingVisited = true;
        _host.Get<ISecureStorage>().Remove("SessionToken");
        var vm = Vm<LoadingPageViewModel>();
        await vm.OnNavigatedToCommand.ExecuteAsync(null);
        Assert.Equal("LoginIntroPage", _host.Navigations.Last().Page);
    }

    /// <summary>The page's navigation parameters (the wizard reads them from GetParameters when made); other calls recorded as by the host.</summary>
    public class ParamsNav : System.Reflection.DispatchProxy
    {
        RecordingHost _host; Dictionary<string, object> _parameters;

        public static quasaBex.App.Shared.Services.INavigationService For(RecordingHost host, Dictionary<string, object> parameters)
        {
            var nav = Create<quasaBex.App.Shared.Services.INavigationService, ParamsNav>();
            ((ParamsNav)(object)nav)._host = host;
            ((ParamsNav)(object)nav)._parameters = parameters;
            return nav;
        }

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            if (method.Name == "GetParameters") return _parameters;
            lock (_host.Navigations) _host.Navigations.Add((method.Name, args.FirstOrDefault() as string, args.OfType<IDictionary<string, object>>().FirstOrDefault()));
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType != typeof(void) && method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
