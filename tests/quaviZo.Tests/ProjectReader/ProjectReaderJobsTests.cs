using System.Formats.Tar;
using System.Globalization;
using System.Reflection;
using System.Text;
using MauiHost;
using quasaBex.ProjectReader.Converters;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.ViewModels;
using quasaBex.ProjectReader.Views;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Views.ContentViews;

namespace quaviZo.Tests.ProjectReader;

public class ProjectReaderJobsTests
{
    /// <summary>
    /// Step s2 has a fabric and is shown only when StretchLight is chosen. The two presentables
    /// with id s1 give step Cut a video and an image resource.
    /// </summary>
    const string Project = "P42";
    const string ProjectXml = """
        <project identifier="P42">
          <abstract xml:lang="en" id="a1">A tote bag</abstract>
          <materials xml:lang="en" image="mat.png"><material>Thread</material><material>Zipper</material></materials>
          <fabrics><fabric>WovenMedium</fabric><fabric>StretchLight</fabric></fabrics>
          <presentables>
            <presentable id="a1" type="abstract"><presentable_file>a.png</presentable_file></presentable>
            <presentable id="s1" type="video"><vimeo_player>https://player.example/1</vimeo_player></presentable>
            <presentable id="s1" type="image"><presentable_file>s1.png</presentable_file></presentable>
          </presentables>
          <steps>
            <step presentableID="s1" sewableID="w1" animation_start_second="5" animation_stop_second="9">
              <heading xml:lang="en">Cut</heading><body xml:lang="en"><p>Cut <img src="image_path_pic.png"></img></p></body></step>
            <step presentableID="s2" fabric="StretchLight"><heading xml:lang="en">Stretch</heading></step>
            <step presentableID="s3"><heading xml:lang="en">Sew</heading></step>
          </steps>
          <sewables>
            <sewable id="w1" iconSource="w1.png" sewableSource="w1.vp3" sewableKind="vp3"/>
            <sewable id="w2" iconSource="w2.svg" sewableSource="w2.sh7" sewableKind="sh7"/>
          </sewables>
        </project>
        """;

    static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

    /// <summary>A .jos (tar holding project.xml and its items) in the reader's download cache; written once, as the
    /// reader keeps the project it shows open.</summary>
    static void PutInCache(string projectID, string projectXml, params (string Name, byte[] Data)[] items)
    {
        // This folder and file name must be where GetStreamOnJOSFile looks, or OpenProject's check
        // for ALREADY_CACHED fails.
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "project-reader-jos-cache")).FullName, projectID + ".jos");
        // A file left by an earlier test is kept as it is, so every caller must pass the same XML
        // and items.
        if (File.Exists(file))
            return;
        using var tar = new TarWriter(File.Create(file), TarEntryFormat.Pax);
        foreach (var (name, data) in items.Append(("project.xml", Encoding.UTF8.GetBytes(projectXml))))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(data) });
    }

    /// <summary>A host with the test project opened from the download cache, as the sewing assistant opens it.</summary>
    static async Task<RecordingHost> OpenProject()
    {
        var host = new RecordingHost();
        // These names match the presentable_file, image and iconSource entries of ProjectXml.
        // Their byte contents are what the asserts compare.
        PutInCache(Project, ProjectXml, ("a.png", Bytes("A")), ("mat.png", Bytes("M")), ("s1.png", Bytes("S1")), ("w1.png", Bytes("W1")), ("w2.svg", Bytes("<svg/>")));
        var (result, stream) = await host.Get<IProjectJOSProvider>().GetStreamOnJOSFile(Project, true);
        Assert.Equal(IProjectJOSProvider.Result.ALREADY_CACHED, result);
        // The opened stream is handed over, so the provider reads the cached tar.
        host.Get<IProjectInformationProvider>().SetCurrentProjectID(Project, stream);
        return host;
    }

    [Fact]
    public async Task ReadsAbstractMaterialsFabricsStepsAndSewables()
    {
        var info = (await OpenProject()).Get<IProjectInformationProvider>();
        var abs = info.GetAbstract(null);
        Assert.Equal("A tote bag", abs.AbstractText);
        Assert.Equal(Bytes("A"), await abs.ImagePresentable());
        var (materials, image) = info.ListMaterials.Value;
        Assert.Equal(["Thread", "Zipper"], materials);
        Assert.Equal(Bytes("M"), image);
        Assert.Equal(["WovenMedium", "StretchLight"], info.ListOfAllowedFabrics);

        // With no fabric the Stretch step is left out, so Sew gets index 1, not 2. Step s3 has no
        // sewable, which gives null.
        var steps = info.GetSteps(0, 10, null).ToList();
        Assert.Equal([(0, "Cut", "w1"), (1, "Sew", null)], steps.Select(s => (s.StepIndex, s.Heading, s.SewableID)));
        // The resources follow the document order of the s1 presentables: video first, then image.
        Assert.Equal([(StepResourcePresentableType.video, StepResourceSubType.vimeo), (StepResourcePresentableType.Image, StepResourceSubType.Page)],
            steps[0].Resources.Select(r => (r.presentableType, r.subType)));
        // The last resource is the image, whose bytes come from s1.png in the tar.
        Assert.Equal(Bytes("S1"), await steps[0].Resources.Last().bytesMaker());
        Assert.Equal("Cut Stretch Sew", string.Join(" ", info.GetSteps(0, 10, "StretchLight").Select(s => s.Heading)));
        // sewableKind vp3 maps to Motif and sh7 to Stitch.
        Assert.Equal([("w1", ISewable.PresentableKind.Motif), ("w2", ISewable.PresentableKind.Stitch)], info.GetAllSewables(null).Select(s => (s.Id, s.SewableKind.Value)));
    }

    [Fact]
    public async Task StepHtml_HasVideoImagesAndMaterialsChecklist()
    {
        var host = await OpenProject();
        // The step body's image_path_pic.png is read from this file, as the base64 of "PIC" in the
        // page shows.
        File.WriteAllBytes(Path.Combine(quasaBex.SewingAssistant.Constants.SewingAssistantImageFolderPath, "pic.png"), Bytes("PIC"));
        quasaBex.SewingAssistant.DataCache.IsImageUpdateNeeded = false; // the images are here (the app's start may still be fetching them)
        var html = host.Get<IHtmlConverter>();
        var step = html.StepPageContentToHtml(host.Get<IProjectInformationProvider>().GetSteps(0, 1, null).Single());
        // The step's start and stop seconds (5 and 9) become #t=5&end=9 on the player URL.
        Assert.Contains("src=\"https://player.example/1#t=5&end=9&loop=1", step);
        Assert.Contains("<h3>Cut</h3>", step);

        var page = (string)new StepToHTMLConverter().Convert(step, typeof(string), null, CultureInfo.InvariantCulture);
        Assert.StartsWith("<html>", page);
        Assert.Contains($"<img src=\"data:image/png;base64,{Convert.ToBase64String(Bytes("PIC"))}\">", page);

        var list = html.ListMaterialToHtml(["Thread", "Zipper"], "List of Materials", Project);
        Assert.Contains("<h3>List of Materials</h3>", list);
        // Split returns one more part than there are matches: two checkboxes give three parts.
        Assert.Equal(2, list.Split("type=\"checkbox\"").Length - 1);
        Assert.Contains(">Zipper</label>", list);
    }

    [Fact]
    public void CategoriesPerMachine_WithNamesAndIcons()
    {
        var host = new RecordingHost();
        var machines = host.Get<IProjectReaderMachines>();
        var factory = host.Get<ICategoryProviderFactory>();
        var info = host.Get<IProjectInformationProvider>();
        // Nine machines, each with eight top categories.
        Assert.Equal(9, machines.GetMachineCodeIDPairs().Count());
        foreach (var (code, id) in machines.GetMachineCodeIDPairs())
        {
            var provider = factory.CreateProvider(code, machines.FabricChoiceShouldBeEmptyForMachine(code));
            // The empty string asks for the top level.
            var top = provider.SubcategoriesForCategory("").ToList();
            Assert.Equal(8, top.Count);
            var sewing = top.Single(c => provider.NameOfCategory(c.CategoryID, "de") == "Sewing");
            Assert.Equal(quasaBex.App.Shared.Models.FontIcons.Stitch_24, info.IconForCategoryIDOrNull(sewing.CategoryID, "Sewing"));
            Assert.True(info.IsCategoryRequiringFabricChoice(sewing.CategoryID, "Sewing"));
        }
        // An unknown machine code throws instead of giving an empty provider.
        Assert.Throws<KeyNotFoundException>(() => factory.CreateProvider("unknown", false));
    }

    [Fact]
    public async Task ReaderPage_OpensAtFirstPage_StepsAndChoosesFabric()
    {
        var host = await OpenProject();
        await UiThread.Current.InvokeAsync(async () =>
        {
            // The page as the route gets it, with its view model, opened as the sewing assistant opens it.
            var vm = (ProjectReaderViewModel)host.Get<ProjectReaderPage>().BindingContext;
            await vm.OnNavigatedTo(new Dictionary<string, object>
            {
                { "SelectedMachine", "68026787" }, { "ProjectTitle", "Tote" }, { "ProjectNumber", Project }, { "ShowMachineSyncButton", false },
            });
            // Abstract page, materials page, then the steps for no fabric.
            Assert.Equal(4, vm.LearnCarouselItems.Count);
            // Page numbers count from 1 with two digits, so position 0 shows "01 / 04". Previous
            // is off on the first page.
            Assert.Equal(("Tote", 0, "01 / 04", false, true), (vm.CarouselHeading, vm.CarouselPosition, vm.CarouselPageNo, vm.PrevLessonEnabled, vm.NextLessonEnabled));
            Assert.Equal(["WovenMedium", "StretchLight"], vm.Fabrics.Select(f => f.ID));
            Assert.Equal(["1"], vm.Stitches.Select(a => a.Title));
            Assert.True(vm.ShowAssetsButton);

            vm.GoToNextLessonCommand.Execute(null);
            vm.GoToNextLessonCommand.Execute(null);
            // Two steps forward from 0 reach position 2, shown as "03 / 04".
            Assert.Equal((2, "03 / 04", true), (vm.CarouselPosition, vm.CarouselPageNo, vm.PrevLessonEnabled));
            vm.GoToPreviousLessonCommand.Execute(null);
            Assert.Equal(1, vm.CarouselPosition);

            // The user picks a fabric in the sheet: the pages are read again for it, from the first page.
            await vm.FabricSwitchChangeCommand.ExecuteAsync(null);
            // The sheet is read from a private field by name, so renaming that field breaks this
            // test.
            var sheet = (CommonSelectorBottomSheet)typeof(ProjectReaderViewModel).GetField("fabricSelectionBottomSheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
            sheet.SelectedItem = vm.Fabrics.Single(f => f.ID == "StretchLight");
            // The pages are read again asynchronously. The fabric step takes the count from 4 to
            // 5.
            await TestHost.Until(() => vm.LearnCarouselItems.Count == 5);
            Assert.Equal(("StretchLight", 5, 0, "01 / 05"), (vm.SelectedFabric.ID, vm.LearnCarouselItems.Count, vm.CarouselPosition, vm.CarouselPageNo));
            Assert.False(sheet.IsShown);

            await vm.GoBackCommand.ExecuteAsync(null);
            var (call, _, parameters) = host.Navigations.Last();
            // Going back hands the chosen fabric to the previous page as SelectionData.
            Assert.Equal(("GoBackAsync", "StretchLight"), (call, ((SelectionData)parameters["SelectionData"]).ID));
        });
    }
}
