/*
 * Tests the monitor page's view model against a hand-built IApi proxy whose machine list and
 * status fields the tests swap while the view model keeps asking for them. Each test builds the
 * proxy, records navigation calls, creates the view model and its page on the UI thread, then
 * waits with TestHost.Until for the results: the filtered machine list, the colour block view
 * models and, once the status turns into a thread change, a single navigation to the status page.
 * The view model is disposed in a finally block even when an assertion fails.
 */
using System.Reflection;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using quasaBex.Monitor.ViewModels;
using quasaBex.Monitor.Views;

namespace quaviZo.Tests.Plugins;

public class MonitorTests
{
    /// <summary>An IApi that serves the machine list and the current status, as the hub would.</summary>
    public class Hub : DispatchProxy
    {
        /// <summary>
        /// Read afresh on every call rather than captured when the proxy is made, so a test can
        /// replace the list to make a machine appear.
        /// </summary>
        public List<MachineDescription> Machines;
        public MachineStatus Status;

        /// <summary>
        /// Only the two named IApi members are served, each wrapping the current field value in a
        /// completed task; any other call throws NotSupportedException, so a test fails at once if
        /// the view model uses a member this fake does not serve.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            nameof(IApi.GetMachinesAsync) => Task.FromResult(Machines),
            nameof(IApi.GetMachineStatus) => Task.FromResult(Status),
            _ => throw new NotSupportedException(method.Name),
        };
    }

    /// <summary>
    /// The id doubles as the name, the product id is the id with "p" in front, and each accepts
    /// string becomes one accepted message id: Machine("emb", "get-sewable") accepts only
    /// "get-sewable".
    /// </summary>
    static MachineDescription Machine(string id, params string[] accepts) => new()
    {
        clientId = id, name = id, productId = "p" + id, online = "true",
        AcceptedMessages = accepts.Select(a => new AcceptedMachineMessage { Id = a }).ToList(),
    };

    /// <summary>
    /// Two colour blocks, "d:0" of 100 stitches and "d:1" of 200; with blockId "d:0" and
    /// blockStitch 50, the first block's progress comes out as 0.5.
    /// </summary>
    static MachineStatus Status(string state, string blockId, long blockStitch, long designStitch) => new()
    {
        CurrentState = state, Mode = "embroidery-stitchout", ColorBlockId = blockId, ColorBlockStitchNumber = blockStitch, DesignStitchNumber = designStitch,
        ColorBlocks = new() { new ColorBlock { Index = 0, Id = "d:0", NumStitches = 100, ThreadName = "Red" }, new ColorBlock { Index = 1, Id = "d:1", NumStitches = 200, ThreadName = "Blue" } },
    };

    /// <summary>
    /// The monitor lists the machines that can report a sewable, shows the colour blocks' progress of the
    /// selected one, named by their threads, and, when the machine stops for a thread change, opens the status dialog.
    /// </summary>
    [Fact]
    public async Task ListsMachinesShowsBlockProgressAndOpensThreadChangeDialog()
    {
        await TestHost.App;
        // The created object is both an IApi and a Hub: it goes to the view model as IApi, and the
        // cast gives the test the fields to set.
        var hub = DispatchProxy.Create<IApi, Hub>();
        var fake = (Hub)hub;
        // Only "emb" accepts "get-sewable", so the cutter is expected to be left out of the list.
        fake.Machines = new() { Machine("emb", "get-sewable"), Machine("cutter", "cut") };
        fake.Status = Status("embroidery-stitchout-update", "d:0", 50, 50);
        var (nav, calls) = NavigationRecorder.Create();
        var vm = new MonitorPageViewModel(TestHost.Get<IAnalytics>(), nav, hub, new XamarinFormsDevice(), TestHost.Get<II18n>());
        var scrolledTo = new List<int>();
        // Collects each index the view model asks the page to scroll to; the thread change is
        // expected to give 0 and then 1.
        vm.ScrollToEventEvent += (_, e) => scrolledTo.Add(e.index);
        try
        {
            var page = await TestHost.App.Result.InvokeAsync(() => new MonitorPage(vm));
            await TestHost.Until(() => !vm.BeforeGettingMachines);
            Assert.Equal("emb", Assert.Single(vm.Machines).clientId);

            await UiThreadRun(() => vm.SelectMachine.Execute(vm.Machines[0]));
            await TestHost.Until(() => vm.ColorBlockVMs.Count == 2 && vm.Status != null);
            var labels = await TestHost.App.Result.InvokeAsync(() => page.FindByName<StackLayout>("ColorBlocks").GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList());
            Assert.Equal(["Red", "Blue"], labels);
            // Block 0 at stitch 50 of 100 gives 0.5 and is in progress, while block 1 has not
            // started, so it is 0 and not complete; with no thread change yet there is no
            // navigation.
            Assert.Equal((0.5, true, 0.0, false), (vm.ColorBlockVMs[0].Progress, vm.ColorBlockVMs[0].IsInProgress, vm.ColorBlockVMs[1].Progress, vm.ColorBlockVMs[1].IsComplete));
            Assert.Empty(calls.Calls);

            // The first block is done and the machine waits for the second thread.
            fake.Status = Status("change-thread", "d:1", 0, 100);
            // Waits for the view model to fetch the swapped status and react to it.
            await TestHost.Until(() => calls.Calls.Count > 0);
            var (method, args) = Assert.Single(calls.Calls.Where(c => c.Method == "NavigateAsync"));
            Assert.Equal("MachineStatusPage", args[0]);
            // The navigation parameters carry the machine's current state under "CurrentState".
            Assert.Equal("change-thread", ((Dictionary<string, object>)args[1])["CurrentState"]);
            // Design stitch 100 covers all 100 stitches of block 0, so it is complete at 1.0,
            // while block 1 is now the one in progress.
            Assert.Equal((1.0, true, true), (vm.ColorBlockVMs[0].Progress, vm.ColorBlockVMs[0].IsComplete, vm.ColorBlockVMs[1].IsInProgress));
            Assert.Equal(new[] { 0, 1 }, scrolledTo);
        }
        finally { vm.Dispose(); }
    }

    /// <summary>
    /// A machine that comes on after the monitor opened is listed at the next machine poll, and a status whose block
    /// in progress has no stitch number yet shows that block at 0 and still opens the thread-change dialog.
    /// </summary>
    [Fact]
    public async Task ListsAMachineThatComesOnAndFollowsABlockWithoutAStitchNumber()
    {
        await TestHost.App;
        var hub = DispatchProxy.Create<IApi, Hub>();
        var fake = (Hub)hub;
        fake.Machines = new() { Machine("emb", "get-sewable") };
        fake.Status = Status("embroidery-stitchout-update", "d:0", 50, 50);
        var (nav, calls) = NavigationRecorder.Create();
        var vm = new MonitorPageViewModel(TestHost.Get<IAnalytics>(), nav, hub, new XamarinFormsDevice(), TestHost.Get<II18n>());
        try
        {
            await TestHost.App.Result.InvokeAsync(() => new MonitorPage(vm));
            await TestHost.Until(() => !vm.BeforeGettingMachines);
            // Replaced while the page is open; a later machine fetch has to bring in "emb2".
            fake.Machines = new() { Machine("emb", "get-sewable"), Machine("emb2", "get-sewable") };
            await TestHost.Until(() => vm.Machines.Count == 2);

            await UiThreadRun(() => vm.SelectMachine.Execute(vm.Machines[0]));
            await TestHost.Until(() => vm.ColorBlockVMs.Count == 2 && vm.Status != null);
            var status = Status("change-thread", "d:1", 0, 100);
            // A null stitch number stands for a block that has just begun.
            status.ColorBlockStitchNumber = null;
            fake.Status = status;
            await TestHost.Until(() => calls.Calls.Count > 0);
            Assert.Equal("MachineStatusPage", Assert.Single(calls.Calls.Where(c => c.Method == "NavigateAsync")).Args[0]);
            // The missing stitch number gives block 1 a progress of 0 rather than an error.
            Assert.Equal((0.0, true), (vm.ColorBlockVMs[1].Progress, vm.ColorBlockVMs[1].IsInProgress));
        }
        finally { vm.Dispose(); }
    }

    /// <summary>
    /// The UI thread's InvokeAsync takes a function that returns a value, so the action is wrapped
    /// and returns 0.
    /// </summary>
    static Task UiThreadRun(Action action) => MauiHost.UiThread.Current.InvokeAsync(() => { action(); return 0; });
}
