// Device stand-in for the cutting machine (CyreRa ASCII protocol over TCP). Not the device: it
// answers the app's cutter commands from a small state model (idle, busy,
// paused, blade error; mat in or out; bytes announced, received and processed; firmware languages),
// takes the PLT body announced with BD:20, moves its progress while cutting and returns to idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CutterStandIn
{
    public enum MachineState { Idle, Busy, Paused, BladeError }

    public class CutterMachine : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly object _gate = new object();
        private readonly List<string> _commands = new List<string>();
        private readonly StringBuilder _plt = new StringBuilder();
        private Timer _timer;
        private int _pending;
        private int _moveTicks;

        /// <summary>Port 0 picks a free port; Port tells which after Start.</summary>
        public CutterMachine(int port = 8080) => _listener = new TcpListener(IPAddress.Loopback, port);

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string SoftwareVersion { get; set; } = "V2.400";
        public string HardwareVersion { get; set; } = "V1.0";
        public string HeadType { get; set; } = "PGDIYA";
        public string ProductId { get; set; } = "CM12";
        public string Mac { get; set; } = "aa:bb:cc:dd:ee:ff";
        public string WifiVersion { get; set; } = "1.2.3";
        /// <summary>Firmware language ids, answered to BD:50.</summary>
        public string Languages { get; set; } = "2,1";
        public bool MatIn { get; set; }
        /// <summary>Bytes processed per 20 ms tick while cutting.</summary>
        public int BytesPerTick { get; set; } = 64;

        public MachineState State { get; private set; }
        public int StartMode { get; private set; } = 2;
        public int Announced { get; private set; }
        public int Received { get; private set; }
        public int Processed { get; private set; }
        public (int X, int Y) Head { get; private set; }
        public (int X, int Y)? InitialPosition { get; private set; }
        public string Plt { get { lock (_gate) return _plt.ToString(); } }
        public string[] Commands { get { lock (_gate) return _commands.ToArray(); } }

        public CutterMachine Start()
        {
            _listener.Start();
            _timer = new Timer(_ => Tick(), null, 20, 20);
            _ = Task.Run(AcceptLoop);
            return this;
        }

        /// <summary>The machine reports a blade (tool release) error until it is resumed.</summary>
        public void ReportBladeError()
        {
            lock (_gate) State = MachineState.BladeError;
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _listener.Stop();
        }

        private async Task AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = await _listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new List<byte>();
                var chunk = new byte[16384];
                try
                {
                    int n;
                    while ((n = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                    {
                        buffer.AddRange(chunk.Take(n));
                        foreach (var reply in Take(buffer))
                        {
                            var bytes = Encoding.ASCII.GetBytes(reply);
                            await stream.WriteAsync(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Takes the announced PLT bytes raw, else splits commands on ';'; returns the replies.
        /// </summary>
        private List<string> Take(List<byte> buffer)
        {
            var replies = new List<string>();
            lock (_gate)
            {
                while (buffer.Count > 0)
                {
                    if (_pending > 0)
                    {
                        var n = Math.Min(_pending, buffer.Count);
                        _plt.Append(Encoding.ASCII.GetString(buffer.GetRange(0, n).ToArray()));
                        buffer.RemoveRange(0, n);
                        Received += n;
                        _pending -= n;
                        if (_pending == 0 && StartMode == 1 && State == MachineState.Idle)
                            State = MachineState.Busy;
                        continue;
                    }
                    var end = buffer.IndexOf((byte)';');
                    if (end < 0)
                        break;
                    var cmd = Encoding.ASCII.GetString(buffer.GetRange(0, end).ToArray()).Trim();
                    buffer.RemoveRange(0, end + 1);
                    if (cmd.Length == 0)
                        continue;
                    _commands.Add(cmd);
                    var reply = Handle(cmd);
                    if (reply != null)
                        replies.Add(reply);
                }
            }
            return replies;
        }

        private string Handle(string cmd)
        {
            var args = cmd.Contains(',') ? cmd.Substring(cmd.IndexOf(',') + 1).Split(',') : new string[0];
            switch (cmd)
            {
                case "RSVER": return $"SVER={SoftwareVersion};";
                case "RHVER": return $"HVER={HardwareVersion};";
                case "RPGHEAD": return $"PGHEAD={HeadType};";
                case "RPID": return $"PID={ProductId};";
                case "GETMAC": return $"MAC={Mac};";
                case "SETWIFI=3": return $"MAC={Mac};WIFIVER={WifiVersion};";
                case "BD:50": return $"RCMD=50,{Languages};";
                case "BD:10": return $"RCMD=10,{Status()};";
                case "BD:13": return $"RCMD=13,{Processed},{Received};";
                case "BD:36": return Feed();
                case "BD:36,-10000,0,1":
                case "BD:36,-10000,0":
                    MatIn = false;
                    return Feed();
                case "BD:36,0,0,0":
                case "BD:36,0,0,1":
                    MatIn = true;
                    return Feed();
                case "BD:100,17":
                    if (State == MachineState.Idle && Processed < Received)
                        State = MachineState.Busy;
                    return null;
                case "BD:100,7":
                    // Toggles a job in hand; standby, as after a cancel, has none to resume.
                    if (State != MachineState.Idle)
                        State = State == MachineState.Busy ? MachineState.Paused
                            : Processed < Received || _pending > 0 ? MachineState.Busy : MachineState.Idle;
                    return null;
                case "BD:100,6":
                    _pending = 0;
                    State = MachineState.Idle;
                    return null;
                case "BD:100,16":
                    Move(0, 0);
                    return null;
                case "INPG":
                    InitialPosition = Head;
                    return null;
            }
            if (cmd.StartsWith("wBD:20,"))
                return $";RCMD=20,{Received},0;";
            if (cmd.StartsWith("BD:20,") && args.Length == 2 && int.TryParse(args[0], out var size))
            {
                // Error code 1 while a job is running.
                if (State != MachineState.Idle)
                    return $";RCMD=20,1,{size};";
                Announced = _pending = size;
                Received = Processed = 0;
                _plt.Clear();
                if (StartMode == 0)
                    State = MachineState.Busy;
                return $";RCMD=20,0,{size};";
            }
            if (cmd.StartsWith("BD:37,") && int.TryParse(args[0], out var mode))
                StartMode = mode;
            else if (cmd.StartsWith("U") && args.Length == 1 && int.TryParse(cmd.Substring(1, cmd.IndexOf(',') - 1), out var x) && int.TryParse(args[0], out var y))
                Move(x, y);
            // IN, @, UPWIFI= and anything unknown get no reply.
            return null;
        }

        /// <summary>Three ints as the BD:10 parser reads them: (0,0,0) idle, (1,n,0) busy, (1,0,0) paused, (j,0,2) blade error.</summary>
        private string Status()
        {
            var job = Processed < Received || _pending > 0;
            return State switch
            {
                MachineState.Busy => $"1,{Math.Max(1, Received - Processed)},0",
                MachineState.Paused => "1,0,0",
                MachineState.BladeError => $"{(job ? 1 : 0)},0,2",
                _ => "0,0,0",
            };
        }

        private string Feed() => $"RCMD=36,{(MatIn ? 1 : 0)},0;";

        private void Move(int x, int y)
        {
            Head = (x, y);
            if (State == MachineState.Idle)
            {
                State = MachineState.Busy;
                _moveTicks = 3;
            }
        }

        private void Tick()
        {
            lock (_gate)
            {
                if (State != MachineState.Busy)
                    return;
                if (_moveTicks > 0)
                {
                    _moveTicks--;
                    if (_moveTicks == 0 && Processed >= Received)
                        State = MachineState.Idle;
                    return;
                }
                Processed = Math.Min(Received, Processed + BytesPerTick);
                if (Processed >= Received && _pending == 0)
                    State = MachineState.Idle;
            }
        }
    }
}
