using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Cutter;

/// <summary>
/// Runs a cut and watches the machine. Every step of MonitorCoroutine() talks to the machine once
/// and yields what it learned. After StartSend the steps announce the job (BD:20), send the PLT,
/// poll the received count (wBD:20) and then follow the cut through status (BD:10) and progress
/// (BD:13) until the machine is idle again. One lock keeps the talks from mixing on the connection.
/// </summary>
public class CutAndMonitorManager
{
    public enum Mode { Start, Transfer, Cut }
    public enum MachineStatus { Idle, Running, Paused, ToolReleaseError }
    public enum StartPauseResume { Start, Pause, Resume }

    public class Result { public virtual bool isError => false; }
    public class ErrorResult : Result { public override bool isError => true; }
    public class FeedResult : Result
    {
        /// <summary>Null when the machine did not answer.</summary>
        public bool? IsFedIn { get; init; }
        public override bool isError => IsFedIn == null;
    }
    /// <summary>A null status is a reply the parser gives no status for.</summary>
    public class StatusValue : Result { public MachineStatus? machineStatus { get; init; } }
    public class StatusError : ErrorResult { }
    public class NotIdleError : ErrorResult { }
    public class SendingError : ErrorResult { }
    public class SendingDidNotCompleteError : ErrorResult { }
    public class SendingProgressError : ErrorResult { }
    public class SendingProgress : Result { public int Percentage { get; init; } }
    public class CuttingProgress : Result { public int Percentage { get; init; } }
    public class SendingFinished : Result { }

    private const int SendTimeoutInMs = 1500;
    private const int RecvTimeoutInMs = 500;
    // As NetworkUtilities: a transfer whose received count does not grow for 10 s is given up.
    private static readonly TimeSpan TransferStallLimit = TimeSpan.FromSeconds(10);

    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    private string? _plt;
    private bool _closed;

    public CyreRaCommandFactory Factory { get; set; }
    public ICutterConnection CutterConnection { get; set; }
    /// <summary>
    /// Start mode sent as BD:37 before the job: 0 starts while receiving, 1 after receiving, 2
    /// waits for Start.
    /// </summary>
    public int SendModeValue { get; set; } = 2;
    public Mode CurrentMode { get; private set; } = Mode.Start;

    public void StartSend(string plt)
    {
        _plt = plt;
        CurrentMode = Mode.Transfer;
    }

    public void SetModeToStart()
    {
        _plt = null;
        CurrentMode = Mode.Start;
    }

    public Task<bool> RequestStartPauseResume(StartPauseResume request) =>
        Send(request == StartPauseResume.Start ? CyreRaCommandType.startCutting_bd100_17 : CyreRaCommandType.pauseResumeCutting_bd100_7);

    public Task<bool> SendCancelCommand()
    {
        SetModeToStart();
        return Send(CyreRaCommandType.cancelCutting_bd100_6);
    }

    public Task<bool> SendCommandToReturntoOrginPosition() => Send(CyreRaCommandType.returnToOriginPoint);

    /// <summary>
    /// x and y come in document order (PltGenerator.InitialX/InitialY); the machine's first
    /// coordinate runs along the height, so they are swapped back as PltGenerator writes them.
    /// </summary>
    public async Task<bool> SendInitialPositionCommand(int x, int y) => await Talk($"IN;U{y},{x};INPG;@;", false) != null;

    public async Task<bool> GetLoadMatStatus() => (await QueryFeed()).IsFedIn == true;

    public void Close()
    {
        _closed = true;
        CutterConnection?.Close();
    }

    public async IAsyncEnumerable<Result> MonitorCoroutine()
    {
        while (!_closed)
        {
            if (CurrentMode == Mode.Transfer && Interlocked.Exchange(ref _plt, null) is { } plt)
            {
                await foreach (var r in Transfer(plt))
                    yield return r;
                continue;
            }

            if (CurrentMode != Mode.Cut)
                yield return await QueryFeed();

            var status = await QueryStatus();
            yield return status;
            if (CurrentMode != Mode.Cut || status is not StatusValue sv)
                continue;

            var (sent, resp) = await SendRecv(CyreRaCommandType.dataProcessingProgress_bd13);
            if (!sent || resp == null)
                continue;
            var processed = resp.Value.IntArgs.ElementAt(0);
            var received = resp.Value.IntArgs.ElementAt(1);
            yield return new CuttingProgress { Percentage = received > 0 ? (int)Math.Clamp(100L * processed / received, 0, 100) : 0 };

            // Idle with every received byte processed: the cut is over.
            if (sv.machineStatus == MachineStatus.Idle && received > 0 && processed >= received)
            {
                CurrentMode = Mode.Start;
                yield return new SendingFinished();
            }
        }
    }

    private async IAsyncEnumerable<Result> Transfer(string plt)
    {
        var status = await QueryStatus();
        if (status is not StatusValue { machineStatus: MachineStatus.Idle })
        {
            CurrentMode = Mode.Start;
            yield return status is StatusError ? new SendingError() : new NotIdleError();
            yield break;
        }

        var bytes = Encoding.ASCII.GetBytes(plt);
        await Talk($"BD:37,{SendModeValue};", false);
        // ";RCMD=20,<error>,<size>;" with error 0 means the machine takes the next <size> bytes.
        var m = Regex.Match(await Talk($"BD:20,{bytes.Length},1;", true) ?? "", @"RCMD=20,(-?\d+),(-?\d+);");
        if (!m.Success || int.Parse(m.Groups[1].Value) != 0 || !await Talk(() => CutterConnection.SendBytes(bytes)))
        {
            CurrentMode = Mode.Start;
            yield return new SendingError();
            yield break;
        }

        var received = 0;
        var lastGrowth = DateTime.Now;
        while (CurrentMode == Mode.Transfer && received < bytes.Length)
        {
            var count = ParseReceivedCount(await Talk($"wBD:20,{bytes.Length},0;", true), bytes.Length);
            if (count > received)
            {
                received = Math.Min(count, bytes.Length);
                lastGrowth = DateTime.Now;
            }
            else if (DateTime.Now - lastGrowth > TransferStallLimit)
            {
                CurrentMode = Mode.Start;
                yield return new SendingDidNotCompleteError();
                yield break;
            }
            yield return count < 0 ? new SendingProgressError() : new SendingProgress { Percentage = (int)(100L * received / bytes.Length) };
        }

        if (CurrentMode == Mode.Transfer)
            CurrentMode = Mode.Cut;
    }

    /// <summary>
    /// ";RCMD=20,<count>,0;" gives the count; a plain "RCMD=10,0;" or "RCMD=10,1;" means all was
    /// taken (as NetworkUtilities reads it); anything else gives -1.
    /// </summary>
    private static int ParseReceivedCount(string? reply, int size)
    {
        if (reply is "RCMD=10,0;" or "RCMD=10,1;")
            return size;
        var m = Regex.Match(reply ?? "", @"RCMD=20,(\d+),\d+;");
        return m.Success && int.TryParse(m.Groups[1].Value, out var n) ? n : -1;
    }

    private async Task<FeedResult> QueryFeed()
    {
        var (sent, resp) = await SendRecv(CyreRaCommandType.feedStatus_bd36);
        return new FeedResult { IsFedIn = sent && resp != null ? resp.Value.specialResponse == CyreRaCommandResponseType.fedIn : null };
    }

    private async Task<Result> QueryStatus()
    {
        var (sent, resp) = await SendRecv(CyreRaCommandType.machineStatus_bd10);
        if (!sent || resp == null)
            return new StatusError();
        return new StatusValue
        {
            machineStatus = resp.Value.specialResponse switch
            {
                CyreRaCommandResponseType.machineStatus_standby => MachineStatus.Idle,
                CyreRaCommandResponseType.machineStatus_busy => MachineStatus.Running,
                CyreRaCommandResponseType.machineStatus_paused => MachineStatus.Paused,
                CyreRaCommandResponseType.machineStatus_blade_error => MachineStatus.ToolReleaseError,
                _ => null,
            }
        };
    }

    private Task<(bool sent, CyreRaCommandResponse? response)> SendRecv(CyreRaCommandType type) =>
        Talk(() => CutterConnection.SendRecvCmd(Factory.CreateCommand(type), SendTimeoutInMs, RecvTimeoutInMs));

    private Task<bool> Send(CyreRaCommandType type) =>
        Talk(() => CutterConnection.SendBytes(Factory.CreateCommand(type).FormCommand(), SendTimeoutInMs));

    /// <summary>
    /// Null when the send failed; "" for no reply asked or none received.
    /// </summary>
    private Task<string?> Talk(string text, bool withReply) => Talk(async () =>
        !await CutterConnection.SendAsciiText(text, SendTimeoutInMs) ? null
        : withReply ? await CutterConnection.RecvAsciiText(RecvTimeoutInMs) : "");

    private async Task<T> Talk<T>(Func<Task<T>> talk)
    {
        await _lock.WaitAsync();
        try
        {
            return await talk();
        }
        finally
        {
            _lock.Release();
        }
    }
}
