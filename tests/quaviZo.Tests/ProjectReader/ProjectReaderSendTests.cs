using System.Formats.Tar;
using System.Reflection;
using Cyvarix.Crafting.Services;
using MauiHost;
using quasaBex.ProjectReader.ViewModels;
using quasaBex.ProjectReader.Views;
using quasaBex.ProjectReader.Views.ContentViews;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quaviZo.Tests.Server;

namespace quaviZo.Tests.ProjectReader;

public class ProjectReaderSendTests(StandIn server) : IClassFixture<StandIn>
{
    const string ReaderMachine = "68026787", Sewing = "68025639";

    [Fact]
    public async Task A_category_project_opens_in_the_reader_and_is_sent_to_the_machine_step_by_step()
    {
        // The Sewing category's project as the stand-in serves it, and the user's machine online there.
        using (var tar = new TarWriter(File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(server.Files, "v4.3")).FullName, "68100002.jos")), TarEntryFormat.Pax))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "project.xml") { DataStream = new MemoryStream("""
                <project identifier="68100002"><abstract xml:lang="en" id="a1">A tote bag</abstract>
                <steps><step presentableID="s1"><heading xml:lang="en">Cut</heading></step><step presentableID="s2"><heading xml:lang="en">Sew</heading></step></steps></project>
                """u8.ToArray()) });
        await server.Client.PutAsync("/standin/machines/M1", new StringContent("""{ "productId": "FHV28802", "name": "Studio" }""", null, "application/json"));
        Task<string> Messages() => server.Client.GetStringAsync("/standin/machines/M1/messages");
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Rea", "Der", "reader@test.local", "Secret#123", "Secret#123");
        // A reader machine among the user's machines (the package catalogue has none).
        var machine = new Machine { ID = ReaderMachine, Name = "Reader machine", Description = "", Image = "" };
        await host.Get<IMachineRepository>().AddMachine(machine);
        try
        {
            var group = host.Get<ProjectGroupViewModel>();
            Assert.Equal(1, await group.LoadProjects(ReaderMachine, Sewing, null));
            Assert.Equal("Tote bag", group.LearningDetails.Single().Name);
            await host.Get<HomePageViewModel>().OpenProjectFileCommand.ExecuteAsync(group.LearningDetails.Single());
            var (_, route, parameters) = host.Navigations.Last();
            Assert.Equal("ProjectReaderPage", route);

            await UiThread.Current.InvokeAsync(async () =>
            {
                var page = host.Get<ProjectReaderPage>();
                var vm = (ProjectReaderViewModel)page.BindingContext;
                await vm.OnNavigatedTo(new(parameters));
                Assert.True(page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Machine").IsVisible);

                await vm.MachineSwitchChangeCommand.ExecuteAsync(null);
                var sheet = (SendToMachineBottomSheet)typeof(ProjectReaderViewModel).GetField("sendToMachineBottomSheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
                sheet.FindByName<CollectionView>("collection").SelectedItem = Assert.Single(sheet.ItemsSource);
                await TestHost.Until(async () => (await Messages()).Contains("\"load-project\""));

                vm.GoToNextLessonCommand.Execute(null);
                await TestHost.Until(async () => (await Messages()).Contains("\"change-step\""));
                await vm.GoBackCommand.ExecuteAsync(null);
            });
        }
        finally { await host.Get<IMachineRepository>().DeleteMachine(machine); }
    }
}
