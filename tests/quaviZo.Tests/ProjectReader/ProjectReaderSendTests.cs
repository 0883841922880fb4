using System.Formats.Tar;
using System.Reflection;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using MauiHost;
using quasaBex.App.Shared.Models;
using quasaBex.ProjectReader.ViewModels;
using quasaBex.ProjectReader.Views;
using quasaBex.ProjectReader.Views.ContentViews;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views;
using quasaBex.SewingAssistant.Views.ContentViews;
using quaviZo.Tests.Server;
using Machine = quasaBex.SewingAssistant.Models.Machine;

namespace quaviZo.Tests.ProjectReader;

public class ProjectReaderSendTests(StandIn server) : IClassFixture<StandIn>
{
    [Fact]
    public async Task A_category_tile_lists_its_project_which_opens_in_the_reader_and_is_sent_to_the_machine_step_by_step()
    {
        // The Quilting category's project as the stand-in serves it, and the user's machine online there.
        using (var tar = new TarWriter(File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(server.Files, "v4.3")).FullName, "68100003.jos")), TarEntryFormat.Pax))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "project.xml") { DataStream = new MemoryStream("""
                <project identifier="68100003"><abstract xml:lang="en" id="a1">A pillow</abstract>
                <steps><step presentableID="s1"><heading xml:lang="en">Cut</heading></step><step presentableID="s2"><heading xml:lang="en">Sew</heading></step></steps></project>
                """u8.ToArray()) });
        await server.Client.PutAsync("/standin/machines/M1", new StringContent("""{ "productId": "FHV28802", "name": "Studio" }""", null, "application/json"));
        Task<string> Messages() => server.Client.GetStringAsync("/standin/machines/M1/messages");
        void Tap(View view) => TestHost.Tap(view);
        // A collection's item as its template makes it for the item, in the collection's view.
        View Item(Element view, object item, string collection = null)
        {
            // Without a collection name, the first CollectionView in the tree is used.
            var items = collection == null ? view.GetVisualTreeDescendants().OfType<CollectionView>().First() : ((ContentView)view).FindByName<CollectionView>(collection);
            // The template is built fresh for the item, with the view as parent, so its bindings
            // resolve as they do in the real list.
            var made = (View)items.ItemTemplate.CreateContent();
            (made.BindingContext, made.Parent) = (item, view);
            // The first descendant with a gesture recognizer is the part that takes the tap.
            return made.GetVisualTreeDescendants().OfType<View>().First(v => v.GestureRecognizers.Count > 0);
        }

        var app = await TestHost.App;
        var api = app.Services.GetRequiredService<IApi>();
        // This user is logged out again in the finally block.
        await api.RegisterAsync("Rea", "Der", "reader@test.local", "Secret#123", "Secret#123");
        var machines = app.Services.GetRequiredService<IMachineRepository>();
        // The app is shared between tests, so the idiom is put back to Desktop afterwards.
        HeadlessPlatform.Device.Idiom = DeviceIdiom.Tablet; // the reader's categories are shown on phones and tablets
        try
        {
            await app.InvokeAsync(async () =>
            {
                // No machine added yet: the sewing assistant tile opens the machine list, where the user adds the reader machine.
                foreach (var added in await machines.GetSelectedMachines())
                    await machines.UpdateMachine(Assign(added, 0));
                await app.Services.GetRequiredService<quasaBex.App.Shared.Services.INavigationService>().NavigateAsync("/SewnetOnboardingPage", new()); // where a new install lands
                // Resolving the home view model marks the session logged in. The key is removed
                // again if it was absent before, so other tests start from the same state.
                bool loggedIn = Preferences.Default.ContainsKey(SewnetHomePageViewModel.LoggedIn);
                var sewnetHome = app.Services.GetRequiredService<SewnetHomePageViewModel>();
                if (!loggedIn)
                    Preferences.Default.Remove(SewnetHomePageViewModel.LoggedIn);
                await ((IAsyncRelayCommand<SewnetSpaceModel>)sewnetHome.GoToSewnetSpace).ExecuteAsync(sewnetHome.SewnetSpaces.Single(s => s.Image == FontIcons.Sewing_assistant_24));
                var list = (MachineListViewModel)Assert.IsType<MachineListPage>(Shell.Current.CurrentPage).BindingContext;
                await TestHost.Until(() => !list.IsLoading);
                // The machine is picked by its list name, so it must appear there exactly once.
                await ((IAsyncRelayCommand<Machine>)list.Select).ExecuteAsync(list.MachineList.Single(m => m.Name == "Sample Project Reader 4"));
                await list.AddMachineCommand.ExecuteAsync(null);

                // Its home: the learning center, the Quilting tile, its project category, then its project.
                var home = Assert.IsType<HomePage>(Shell.Current.CurrentPage);
                await TestHost.Until(() => home.GetVisualTreeDescendants().OfType<MyMachineView>().Any(v => ((MachineViewModel)v.BindingContext).IsLearningCenterVisible));
                var myMachine = home.GetVisualTreeDescendants().OfType<MyMachineView>().Single();
                Tap(myMachine.FindByName<Border>("learningCenter"));
                var center = home.GetVisualTreeDescendants().OfType<LearningCenterHome>().Single();
                Tap(Item(center, ((LearningCenterViewModel)center.BindingContext).Tiles.Single(t => t.TabName == "Quilting")));
                var categories = home.GetVisualTreeDescendants().OfType<ProjectCategoryView>().Single();
                var category = Assert.Single(((ProjectCategoryViewModel)categories.BindingContext).LearningDetails);
                Assert.Equal(("Quilting projects", 1), (category.Name, category.FilteredProjectCount));
                Tap(Item(categories, category, "learnItems"));
                await TestHost.Until(() => home.GetVisualTreeDescendants().OfType<ProjectGroupView>().Any());
                var group = home.GetVisualTreeDescendants().OfType<ProjectGroupView>().Single();
                var project = Assert.Single(((ProjectGroupViewModel)group.BindingContext).LearningDetails);
                Assert.Equal("Patchwork pillow", project.Name);
                var homeVm = (HomePageViewModel)home.BindingContext;
                // A tap within 400 ms of the category tap is dropped, so the test waits that out.
                await TestHost.Until(() => DateTime.Now - homeVm.LastTapTime_ProjectCategory > TimeSpan.FromMilliseconds(400)); // a tap right after the category's is dropped
                Tap(Item(group, project));

                // The reader, with the Machine button: choosing the machine sends the project, the next page its step.
                await TestHost.Until(() => Shell.Current.CurrentPage is ProjectReaderPage);
                var page = (ProjectReaderPage)Shell.Current.CurrentPage;
                var vm = (ProjectReaderViewModel)page.BindingContext;
                // The carousel is filled after navigation, not during it.
                await TestHost.Until(() => vm.LearnCarouselItems.Count > 0);
                Assert.True(page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Machine").IsVisible);
                await vm.MachineSwitchChangeCommand.ExecuteAsync(null);
                // Read from a private field by name, like the fabric sheet.
                var sheet = (SendToMachineBottomSheet)typeof(ProjectReaderViewModel).GetField("sendToMachineBottomSheet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
                // Choosing the sheet's only machine is what sends the project.
                sheet.FindByName<CollectionView>("collection").SelectedItem = Assert.Single(sheet.ItemsSource);
                await TestHost.Until(async () => (await Messages()).Contains("\"load-project\""));
                vm.GoToNextLessonCommand.Execute(null);
                await TestHost.Until(async () => (await Messages()).Contains("\"change-step\""));
            });
        }
        finally
        {
            // Idiom, login, machine selection and page are restored even when an assert fails,
            // since later tests share the app.
            HeadlessPlatform.Device.Idiom = DeviceIdiom.Desktop;
            await api.Logout();
            foreach (var added in await machines.GetSelectedMachines())
                await machines.UpdateMachine(Assign(added, 0));
            await app.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"));
        }
    }

    /// <summary>
    /// Returns the same machine, so the change can be passed straight to UpdateMachine.
    /// </summary>
    static Machine Assign(Machine machine, int selected) { machine.Selected = selected; return machine; }
}
