/*
 * Runs the cutter client against an in-process CutterMachine on loopback, so no real cutter is
 * needed. Each test class instance starts its own machine and points the factory's process-wide
 * port at it; Dispose closes the connection, stops the machine and resets the port, which is why
 * the collection disables parallel runs. Manager builds a CutAndMonitorManager over a fresh
 * connection, and Until pumps the monitor coroutine until a matching report arrives. The tests
 * cover version and identity queries, status and mat handling, a whole PLT job with pause, error
 * and cancel, head positioning, and a machine that never answers.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using CutterStandIn;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Cutter.Detail;
using static Cyvarix.Crafting.Cutter.CutAndMonitorManager;

namespace quaviZo.Tests.Cutter;

// One collection: the factory's port is process-wide, so these tests run one after another.
[CollectionDefinition("Cutter", DisableParallelization = true)]
public class CutterCollection { }

[Collection("Cutter")]
public class CutterJobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own machine, created with
    /// 0 and then read back through its Port.
    /// </summary>
    private readonly CutterMachine _machine = new CutterMachine(0).Start();
    /// <summary>
    /// Holds only the latest connection Connect opened, so Dispose can close it.
    /// </summary>
    private ICutterConnection _cc;

    /// <summary>
    /// Runs before any Connect, so every connection in the test reaches this machine.
    /// </summary>
    public CutterJobTests() => CutterConnectionFactory.port_number = _machine.Port;

    public void Dispose()
    {
        _cc?.Close();
        _machine.Dispose();
        // Puts the factory's port back to 8080 for code that runs after this test.
        CutterConnectionFactory.port_number = 8080;
    }

    private async Task<ICutterConnection> Connect() => _cc = await CutterConnectionFactory.MakeTCPIPConnection("127.0.0.1");

    private async Task<CutAndMonitorManager> Manager()
    {
        var cc = await Connect();
        // The command factory and the manager share the connection just opened.
        return new CutAndMonitorManager { Factory = await ((ICyreRaCommandFactoryFactory)new CyreRaCommandFactoryFactory()).CreateFactory(cc), CutterConnection = cc };
    }

    private static async Task<Result> Until(IAsyncEnumerator<Result> co, Func<Result, bool> done, List<Result> seen = null)
    {
        // The 300-report cap makes a machine that never reaches the report fail the test rather
        // than hang; an ended coroutine also stops the loop.
        for (var i = 0; i < 300 && await co.MoveNextAsync(); i++)
        {
            // Every report, the matching one included, is kept so callers can check progress
            // reports afterwards.
            seen?.Add(co.Current);
            if (done(co.Current))
                return co.Current;
        }
        throw new Xunit.Sdk.XunitException("the machine never reached the expected report");
    }

    /// <summary>
    /// Only StatusValue reports can match; any other report type gives false.
    /// </summary>
    private static Func<Result, bool> Is(MachineStatus s) => r => r is StatusValue { machineStatus: var m } && m == s;

    [Fact]
    public async Task Connect_by_ip_reads_versions_head_pid_and_mac()
    {
        var cc = await Connect();
        async Task<CyreRaCommandResponse> Ask(CyreRaCommand cmd)
        {
            var (sent, response) = await cc.SendRecvCmd(cmd);
            Assert.True(sent);
            return response.Value;
        }

        Assert.Equal("V2.400", (await Ask(new CyreRaCommand_RSVER())).StringArgs.Single());
        // Unlike RSVER, this version string is compared ignoring case.
        Assert.Equal("V2.400", (await Ask(new CyreRaCommand_GETVERSION())).StringArgs.Single(), ignoreCase: true);
        Assert.Equal("V1.0", (await Ask(new CyreRaCommand_RHVER())).StringArgs.Single());
        Assert.Equal(CyreRaCommandResponseType.pghead_12inch_PGDIYA, (await Ask(new CyreRaCommand_RPGHEAD())).specialResponse);
        Assert.Equal("CM12", (await Ask(new CyreRaCommand_RPID())).StringArgs.Single());
        Assert.Equal("aa:bb:cc:dd:ee:ff", (await Ask(new CyreRaCommand_GETMAC())).StringArgs.Single());
        Assert.Equal("1.2.3", (await Ask(new CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion())).StringArgs.Single());
    }

    [Fact]
    public async Task Status_progress_mat_and_firmware_language()
    {
        var m = await Manager();
        var (_, status) = await _cc.SendRecvCmd(m.Factory.CreateCommand(CyreRaCommandType.machineStatus_bd10));
        Assert.Equal(CyreRaCommandResponseType.machineStatus_standby, status.Value.specialResponse);
        var (_, progress) = await _cc.SendRecvCmd(m.Factory.CreateCommand(CyreRaCommandType.dataProcessingProgress_bd13));
        Assert.Equal(new[] { 0, 0 }, progress.Value.IntArgs);

        Assert.False(await m.GetLoadMatStatus());
        // Raw ASCII BD:36 loads the mat; the machine confirms with RCMD=36,1,0; before the status
        // turns true.
        await _cc.SendAsciiText("BD:36,0,0,1;");
        Assert.Equal("RCMD=36,1,0;", await _cc.RecvAsciiText(500));
        Assert.True(await m.GetLoadMatStatus());
        var (ejected, _) = await _cc.SendRecvCmd(m.Factory.CreateCommand(CyreRaCommandType.ejectMat_bd36_N10000));
        Assert.True(ejected);
        Assert.False(_machine.MatIn);
        Assert.False(await m.GetLoadMatStatus());

        Assert.Equal("2,1", (await _cc.SendRecvCmd(new CyreRaCommand_firmware_language_BD50())).response.Value.StringArgs.Single());
        _machine.Languages = "3";
        Assert.Equal("3", (await _cc.SendRecvCmd(new CyreRaCommand_firmware_language_BD50())).response.Value.StringArgs.Single());
    }

    [Fact]
    public async Task Plt_job_is_sent_started_paused_resumed_and_cut_to_the_end()
    {
        // With only 16 bytes per tick, transfer and cutting span many reports, so pause, resume
        // and the error can be observed mid-job.
        _machine.BytesPerTick = 16;
        // Sixty up/down strokes 40 units apart, ending with a pen-up at the origin and the @
        // terminator.
        var plt = ";IN;T1,1,300,80; " + string.Concat(Enumerable.Range(0, 60).Select(i => $"U{i * 40},0 D{i * 40},400 ")) + "U0,0 @;";
        var m = await Manager();
        var co = m.MonitorCoroutine().GetAsyncEnumerator();
        var seen = new List<Result>();

        m.StartSend(plt);
        Assert.Equal(Mode.Transfer, m.CurrentMode);
        await Until(co, r => r is SendingProgress { Percentage: 100 }, seen);
        Assert.Equal(plt, _machine.Plt);
        // The machine was told the full text length before the data arrived.
        Assert.Equal(plt.Length, _machine.Announced);
        Assert.Equal(2, _machine.StartMode);

        // After the transfer the machine sits idle until Start is requested, and the manager is
        // then in Cut mode.
        await Until(co, Is(MachineStatus.Idle));   // waits for Start
        Assert.Equal(Mode.Cut, m.CurrentMode);
        await m.RequestStartPauseResume(StartPauseResume.Start);
        await Until(co, Is(MachineStatus.Running));
        await m.RequestStartPauseResume(StartPauseResume.Pause);
        await Until(co, Is(MachineStatus.Paused));
        await m.RequestStartPauseResume(StartPauseResume.Resume);
        await Until(co, Is(MachineStatus.Running));

        // A blade error stops the job in ToolReleaseError; Resume clears it and cutting runs to
        // SendingFinished.
        _machine.ReportBladeError();
        await Until(co, Is(MachineStatus.ToolReleaseError));
        await m.RequestStartPauseResume(StartPauseResume.Resume);
        await Until(co, r => r is SendingFinished, seen);

        Assert.Equal(100, seen.OfType<CuttingProgress>().Last().Percentage);
        Assert.Equal(MachineState.Idle, _machine.State);
        Assert.Equal(Mode.Start, m.CurrentMode);

        // A second job is cancelled while cutting.
        m.SendModeValue = 1;
        // SendModeValue was set to 1 before this second send.
        m.StartSend(plt);
        await Until(co, Is(MachineStatus.Running));
        // Cancel returns the manager to Start at once; the machine then goes idle with fewer bytes
        // processed than received, so the cut stopped early.
        await m.SendCancelCommand();
        Assert.Equal(Mode.Start, m.CurrentMode);
        await Until(co, Is(MachineStatus.Idle));
        Assert.True(_machine.Processed < _machine.Received);
    }

    [Fact]
    public async Task Return_to_origin_and_initial_position()
    {
        var m = await Manager();
        var co = m.MonitorCoroutine().GetAsyncEnumerator();

        // The machine records the two arguments in the opposite order, as (250, 100).
        Assert.True(await m.SendInitialPositionCommand(100, 250));
        await Until(co, Is(MachineStatus.Idle));
        Assert.Equal((250, 100), _machine.InitialPosition);

        Assert.True(await m.SendCommandToReturntoOrginPosition());
        await Until(co, Is(MachineStatus.Idle));
        Assert.Equal((0, 0), _machine.Head);
        // Return to origin is sent as BD:100,16 and leaves the head at (0, 0).
        Assert.Contains("BD:100,16", _machine.Commands);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task A_machine_that_does_not_answer_gives_the_error_path(bool silentListener)
    {
        // Nothing listening at all (the port only bound, so no other process takes it meanwhile), or a listener that
        // takes the connection and never answers.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        // Binding without listening refuses connections; listening accepts them but never replies.
        silent.Server.Bind(silent.LocalEndpoint);
        if (silentListener)
            silent.Server.Listen();
        CutterConnectionFactory.port_number = ((IPEndPoint)silent.Server.LocalEndPoint).Port;
        try
        {
            var clock = Stopwatch.StartNew();
            var cc = await Connect();
            // With 300 and 300 as limits, the command fails with sent false and no response.
            var (sent, response) = await cc.SendRecvCmd(new CyreRaCommand_RSVER(), 300, 300);
            Assert.False(sent);
            Assert.Null(response);

            var m = new CutAndMonitorManager { Factory = await ((ICyreRaCommandFactoryFactory)new CyreRaCommandFactoryFactory()).CreateFactory(cc), CutterConnection = cc };
            var co = m.MonitorCoroutine().GetAsyncEnumerator();
            // With no answer the monitor first yields a feed error with unknown mat state, then a
            // status error.
            Assert.True(await co.MoveNextAsync());
            Assert.True(co.Current is FeedResult { IsFedIn: null, isError: true });
            Assert.True(await co.MoveNextAsync());
            Assert.IsType<StatusError>(co.Current);
            // A send on the dead connection yields SendingError and leaves the manager in Start
            // mode.
            m.StartSend("IN;@;");
            Assert.True(await co.MoveNextAsync());
            Assert.IsType<SendingError>(co.Current);
            Assert.Equal(Mode.Start, m.CurrentMode);
            Assert.False(await m.GetLoadMatStatus());
            // All of these failures must come back within 15 seconds.
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), clock.Elapsed.ToString());
        }
        finally
        {
            silent.Stop();
        }
    }
}
