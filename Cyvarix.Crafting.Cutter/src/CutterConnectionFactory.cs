/*
 * Builds cutter connections over TCP and supplies two ICutterConnection implementations.
 * MakeTCPIPConnection creates a TCPIPConnection1 for port_number and tries to connect once,
 * returning the object even if that fails, because each later send or receive reconnects through
 * ReconnectIfNeeded. TCPIPConnection1 writes through a NetworkStream in chunks and receives by
 * keeping one ReadAsync outstanding across calls; that read's continuation queues bytes, which
 * RecvBytes_02 drains under lock(this). SuperSimpleTcpConnection wraps a SimpleTcpClient,
 * collecting bytes from its DataReceived event into a locked buffer and confirming sends through
 * its DataSent event. Both take their default timeouts and the FriendlyBytes log formatter from
 * TCPIPConnectionBase, and log only when a Logger is set.
 */
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Cutter.Detail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SuperSimpleTcp;
using DataReceivedEventArgs = SuperSimpleTcp.DataReceivedEventArgs;

namespace Cyvarix.Crafting.Cutter
{
    public static partial class CutterConnectionFactory
    {
        public static IPreferences Preferences { get; set; } = null!;
        // The machine listens on 8080; settable so tests can reach a stand-in on a free port.
        internal static int port_number { get; set; } = 8080;

        /// <summary>
        /// The connection is returned even when the first connect fails; it is closed in that case,
        /// and its next send or receive connects again through ReconnectIfNeeded. The port comes
        /// from port_number, not from the Port default.
        /// </summary>
        public static async Task<ICutterConnection> MakeTCPIPConnection(string server_ip, int timeoutInMilliseconds = 2000)
        {
            var cc = new TCPIPConnection1() { IPAddress = server_ip, Port = port_number };
            if (!await cc.Connect())
            {
                ((ICutterConnection)cc).Close();
            }
            return cc;
        }

        /// <summary>
        /// Wraps SimpleTcpClient. The constructor only builds the client and attaches event
        /// handlers, so the first connect happens lazily in IsValidAndOpen, SendBytes or RecvBytes.
        /// Incoming bytes arrive on the library's event thread and stay in _recv until RecvBytes
        /// takes them.
        /// </summary>
        private class SuperSimpleTcpConnection : TCPIPConnectionBase, ICutterConnection
        {
            public System.Action<string>? Logger { get; set; } = null!;

            internal SimpleTcpClient SimpleTcpClient { get; private set; }

            public SuperSimpleTcpConnection(string ip, int port)
            {
                // _recv is created before the DataReceived handler is attached, because that
                // handler writes into it.
                _recv = new Recv();
                SimpleTcpClient = new SimpleTcpClient(ip, port);

                void dataReceived(object? o, DataReceivedEventArgs e)
                {
                    _recv.Receive(e);
                }

                SimpleTcpClient.Events.DataReceived += dataReceived;

                void disconnected(object? o, ConnectionEventArgs e)
                {
                }

                SimpleTcpClient.Events.Disconnected += disconnected;

                void connected(object? o, ConnectionEventArgs e)
                {
                }

                SimpleTcpClient.Events.Connected += connected;
            }

            void ICutterConnection.Close()
            {
                void dataReceived(object? o, DataReceivedEventArgs e) => _recv.Receive(e);
                SimpleTcpClient.Events.DataReceived -= dataReceived;

                // Disconnect is called only while connected; a later send or receive connects
                // again.
                if (SimpleTcpClient.IsConnected)
                {
                    SimpleTcpClient.Disconnect();
                }
            }

            /// <summary>
            /// Reading this property has a side effect: it tries to connect when not connected; a
            /// failed connect reads as false.
            /// </summary>
            bool ICutterConnection.IsValidAndOpen
            {
                get
                {
                    if (SimpleTcpClient.IsConnected) return true;
                    try { SimpleTcpClient.Connect(); } catch { return false; }
                    return SimpleTcpClient.IsConnected;
                }
            }

            bool ICutterConnection.CanWrite => SimpleTcpClient?.IsConnected ?? false;
            bool ICutterConnection.CanRead => SimpleTcpClient?.IsConnected ?? false;

            /// <summary>
            /// Returns everything buffered so far as one array. When the buffer is empty it checks
            /// five more times, 50 ms apart, so it waits about 250 ms at most before returning
            /// null; null also results from a failed connect or a logged exception.
            /// </summary>
            async Task<byte[]?> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
            {
                try
                {
                    if (!SimpleTcpClient.IsConnected)
                    {
                        try
                        {
                            SimpleTcpClient.Connect();
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    // The state is checked again after the connect attempt; a client that is still
                    // not connected gives null.
                    if (!SimpleTcpClient.IsConnected)
                    {
                        return null;
                    }

                    var cnt = _recv.GetBufferSize();
                    if (cnt > 0) return HelpRecvBytes();
                    if (cnt == 0)
                    {
                        for (int j = 0; j < 5; ++j)
                        {
                            await Task.Delay(50);
                            if (_recv.GetBufferSize() > 0) return HelpRecvBytes();
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.MaybeLogException(() => "RecvBytes()", exception);
                }

                return null;
            }

            /// <summary>
            /// The buffer is drained in one step, so bytes that arrive during logging stay for the
            /// next call.
            /// </summary>
            private byte[] HelpRecvBytes()
            {
                var result = _recv.Remove();
                this.MaybeLog(() => "RecvBytes(" + FriendlyBytes(result) + ")");
                return result;
            }

            /// <summary>
            /// The send counts as done only when a DataSent event reports exactly
            /// bytesToSend.Length bytes. The handler is attached before SendAsync, so an early
            /// event is not missed, and it is removed in finally.
            /// </summary>
            async Task<bool> ICutterConnection.SendBytes(byte[] bytesToSend, int? timeoutInMilliseconds)
            {
                if (!SimpleTcpClient.IsConnected)
                {
                    try
                    {
                        SimpleTcpClient.Connect();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                if (!SimpleTcpClient.IsConnected)
                {
                    return false;
                }

                var monitor = new object();
                var sentCount = 0;

                // Runs on the library's event thread; it raises sentCount under the monitor and
                // pulses any waiter.
                void receive(object? sender, DataSentEventArgs e)
                {
                    if (e.BytesSent == bytesToSend.Length)
                    {
                        lock (monitor)
                        {
                            Interlocked.Increment(ref sentCount);
                            Monitor.Pulse(monitor);
                        }
                    }
                }

                try
                {
                    SimpleTcpClient.Events.DataSent += receive;

                    this.MaybeLog(() => "SendBytes(" + FriendlyBytes(bytesToSend) + ")");

                    await SimpleTcpClient.SendAsync(bytesToSend);

                    // Waits in 100 ms slices, and the slice count is the timeout divided by 100,
                    // rounded up: the default 5000 ms gives 50 slices, a 250 ms timeout gives 3.
                    // sentCount is checked before each Wait because a Pulse sent while nobody is
                    // waiting is lost.
                    return await Task.Run(() =>
                    {
                        int incTime = 100;
                        var end = (int)Math.Ceiling((timeoutInMilliseconds ?? DefaultSendTimeoutInMs) / (double)incTime);
                        for (int j = 0; j < end; ++j)
                        {
                            lock (monitor)
                            {
                                if (sentCount > 0)
                                {
                                    return true;
                                }
                                //See if it has been pulsed
                                if (Monitor.Wait(monitor, incTime))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    });
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => "SendBytes(" + FriendlyBytes(bytesToSend) + ")", ex);
                    return false;
                }
                finally
                {
                    SimpleTcpClient.Events.DataSent -= receive;
                }
            }

            /// <summary>
            /// Byte buffer shared between the DataReceived event thread and RecvBytes; every access
            /// takes the lock on _mutex, which serves here only as a monitor object.
            /// </summary>
            private class Recv
            {
                private Mutex _mutex = new Mutex();
                private List<byte> _recvBuffer = new List<byte>();

                internal void Receive(DataReceivedEventArgs e)
                {
                    lock (_mutex)
                    {
                        // SuperSimpleTCP re-uses the buffer:
                        foreach (var b in e.Data)
                        {
                            _recvBuffer.Add(b);
                        }
                    }
                }

                internal int GetBufferSize()
                {
                    lock (_mutex)
                    {
                        return _recvBuffer.Count;
                    }
                }

                internal byte[] Remove()
                {
                    lock (_mutex)
                    {
                        // Copy and clear happen under one lock, so no byte is lost or returned
                        // twice between them.
                        var result = _recvBuffer.ToArray();
                        _recvBuffer.Clear();
                        return result;
                    }
                }
            }

            private Recv _recv;
        }

        /// <summary>
        /// Connection over a raw TcpClient. Close sets the client to null, and every send or
        /// receive first runs ReconnectIfNeeded, which probes the stream and reconnects when the
        /// probe fails.
        /// </summary>
        private class TCPIPConnection1 : TCPIPConnectionBase, ICutterConnection
        {
            public string IPAddress { get; set; } = string.Empty;
            public int Port { get; set; } = 8080;
            public System.Action<string>? Logger { get; set; } = null!;

            private TcpClient? TcpClient { get; set; } = null!;

            /// <summary>
            /// Gives access to the explicitly implemented interface members from inside the class.
            /// </summary>
            private ICutterConnection cc => this;

            /// <summary>
            /// Receives through the queued-read path in RecvBytes_02.
            /// </summary>
            async Task<byte[]?> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
            {
                return await RecvBytes_02(timeoutInMilliseconds);
            }

            /// <summary>
            /// Reads in a loop until one read returns fewer bytes than the buffer size, with
            /// recvTimeout defaulting to DefaultRecvTimeoutInMs. A ReadAsync that misses
            /// recvTimeout counts as 0 bytes: on the first pass that causes one 200 ms pause and
            /// another read, and on a later pass it ends the loop. A full buffer, such as 16384
            /// bytes, leads to another read; an exception sets -1 and stops. Returns null if
            /// nothing was gathered.
            /// </summary>
            private async Task<byte[]?> RecvBytes_01(int? timeoutInMilliseconds)
            {
                if (!await ReconnectIfNeeded()) return null;

                var rcvBufferSize = TcpClient.ReceiveBufferSize;
                var bytesResult = new List<byte>() { Capacity = rcvBufferSize };
                var buffer = new byte[rcvBufferSize];

                try
                {
                    NetworkStream nwStream = TcpClient.GetStream();
                    var continueLoop = true;
                    var loopCounter = -1;
                    while (continueLoop)
                    {
                        loopCounter++;

                        int bytesRead;
                        int recvTimeout;
                        try
                        {
                            recvTimeout = timeoutInMilliseconds ?? DefaultRecvTimeoutInMs;

                            var counter = Interlocked.Increment(ref _recvCounter);
                            this.MaybeLog(() => $"Start ReadAsync {counter}");

                            var dataRecvTask = nwStream.ReadAsync(buffer, 0, rcvBufferSize);

                            await Task.WhenAny(dataRecvTask, Task.Delay(recvTimeout));
                            if (!dataRecvTask.IsCompleted)
                            {
                                bytesRead = 0;
                                this.MaybeLog(() => $"End ReadAsync {counter} - {bytesRead} - timeout");
                            }
                            else
                            {
                                bytesRead = dataRecvTask.Result;
                                this.MaybeLog(() => $"End ReadAsync {counter} - {bytesRead}");
                            }
                        }
                        catch (Exception ex)
                        {
                            this.MaybeLogException(() => "RecvBytes()", ex);
                            bytesRead = -1;
                        }

                        if (bytesRead >= 0)
                        {
                            this.MaybeLog(() => $"RecvBytes({FriendlyBytes(buffer.Take(bytesRead))})");
                            foreach (var b in buffer.Take(bytesRead))
                            {
                                bytesResult.Add(b);
                            }

                            if (bytesRead == 0 && loopCounter == 0)
                            {
                                // Wait for more data
                                await Task.Delay(200);
                                //don't waste too much time here, though
                            }
                            else if (bytesRead < rcvBufferSize)
                            {
                                continueLoop = false;
                            }
                            // if filled whole buffer, continue with another read
                        }
                        else
                        {
                            // nothing read, don't bother trying again
                            continueLoop = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => "RecvBytes()", ex);
                }

                return bytesResult.Count == 0 ? null : bytesResult.ToArray();
            }

            /// <summary>
            /// Waits for data in at most two passes. The first pass waits up to the timeout
            /// (default DefaultSendTimeoutInMs, 5000 ms) for the pending read or for queued data; a
            /// second pass follows only if the first one drained bytes, and it waits 50 ms for
            /// more. Example: a reply arrives after 300 ms, the continuation queues it, the first
            /// pass drains it, the second waits up to 50 ms for a trailing part, and the bytes are
            /// returned. When nothing arrived the result is null, and the pending read can be
            /// reused by the next call.
            /// </summary>
            private async Task<byte[]?> RecvBytes_02(int? timeoutInMilliseconds)
            {
                if (!await ReconnectIfNeeded()) return null;

                var rcvBufferSize = TcpClient.ReceiveBufferSize;
                var bytesResult = new List<byte>() { Capacity = rcvBufferSize };

                bool stillReceivingStuff = true;
                int counter = 0;
                while (stillReceivingStuff)
                {
                    stillReceivingStuff = false;
                    try
                    {
                        var nwStream = TcpClient.GetStream();

                        var recvTaskTmp = recvTask;
                        // A new read starts only when none is pending or the last one is over
                        // (done, faulted or cancelled: a read that finished before SpinupReadAsync
                        // stored it is not cleared by its continuation); otherwise the pending one
                        // is reused.
                        if (!recvTaskTmp.HasValue || recvTaskTmp.Value.Item1?.IsCompleted == true)
                        {
                            var readCounter = Interlocked.Increment(ref _recvCounter);
                            this.MaybeLog(() => $"Start ReadAsync @{readCounter}");

                            SpinupReadAsync(nwStream, readCounter, rcvBufferSize);
                        }
                        else
                        {
                            this.MaybeLog(() => $"Reusing existing ReadAsync @" +
                                (recvTaskTmp?.Item2 ?? -1));
                        }

                        var observedTask = recvTask?.Item1;
                        // A reply that a read left pending by an earlier call has already queued
                        // is taken at once, not after the full timeout.
                        lock (this)
                        {
                            if (_readDataQueue.Any(b => b.Length > 0)) observedTask = Task.CompletedTask;
                        }
                        // observedTask is null when the read's continuation has already cleared
                        // recvTask; the wait is then a plain delay of the same length.
                        if (observedTask == null)
                        {
                            int dlyTimeoutDefault = 50;
                            var dly = counter == 0 ? timeoutInMilliseconds ?? DefaultSendTimeoutInMs : dlyTimeoutDefault;
                            await Task.Delay(dly);
                        }
                        else
                        {
                            int dlyTimeoutDefault = 50;
                            var dly = counter == 0 ? timeoutInMilliseconds ?? DefaultSendTimeoutInMs : dlyTimeoutDefault;
                            await Task.WhenAny(Task.Delay(dly), observedTask);
                        }
                        //Wait for more data
                        // sometimes it's too soon, so we try once

                        lock (this)
                        {
                            // Drains every queued array under the lock the continuation also uses;
                            // finding data on the first pass earns one more pass.
                            if (SyncReadFromDataQueue_NOLOCK(bytesResult) && counter == 0)
                            {
                                stillReceivingStuff = true;
                            }
                            counter += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.MaybeLogException(() => "RecvBytes()", ex);
                        break;
                    }
                }

                return bytesResult.Count == 0 ? null : bytesResult.ToArray();
            }

            /// <summary>
            /// Starts one ReadAsync into a new buffer and records it, with its number, in recvTask.
            /// The continuation queues the bytes under lock(this) and then, through weakSelf,
            /// clears recvTask only if it still holds this read's number, so a newer read started
            /// in the meantime is kept.
            /// </summary>
            private void SpinupReadAsync(NetworkStream nwStream, int readCounter, int rcvBufferSize)
            {
                byte[] buffer = new byte[rcvBufferSize];
                var weakSelf = new WeakReference<TCPIPConnection1>(this);
                var recvTask = nwStream.ReadAsync(buffer, 0, rcvBufferSize).ContinueWith((val) =>
                    {
                        if (val.IsCompleted)
                        {
                            lock (this)
                            {
                                // Copies only the val.Result bytes actually read; a read of 0
                                // bytes queues an empty array, which the draining step skips.
                                _readDataQueue.Enqueue(buffer.Take(val.Result).ToArray());
                            }
                            this.MaybeLog(() => $"ReadSync @{readCounter} succeeded with {val.Result} bytes.");
                        }
                        else
                        {
                            lock (this)
                            {
                                _readDataQueue.Enqueue([]);
                            }
                            this.MaybeLog(() => $"ReadSync @{readCounter} failed.");
                        }
                        if (weakSelf.TryGetTarget(out var self))
                        {
                            if (self.recvTask?.Item2 == readCounter)
                            {
                                self.recvTask = null;
                            }
                        }
                    });
                this.recvTask = (recvTask, readCounter);
            }

            /// <summary>
            /// The caller must hold lock(this). Appends every queued array in order, drops empty
            /// ones, and returns true if at least one byte was added.
            /// </summary>
            private bool SyncReadFromDataQueue_NOLOCK(List<byte> bytesResult)
            {
                var result = false;
                while (_readDataQueue.Count > 0)
                {
                    var val = _readDataQueue.Dequeue();
                    if (val != null && val.Length > 0)
                    {
                        foreach (var b in val)
                        {
                            bytesResult.Add(b);
                            result = true;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Static, so read numbers are unique across all connections; they tag log lines and
            /// let a continuation tell its own read from a newer one.
            /// </summary>
            private static int _recvCounter = 0;
            /// <summary>
            /// Filled by read continuations and drained by RecvBytes_02, both under lock(this).
            /// </summary>
            private Queue<byte[]> _readDataQueue = new Queue<byte[]>();
            /// <summary>
            /// The outstanding read's continuation task and its number, or null when no read is
            /// recorded.
            /// </summary>
            private (Task?, int)? recvTask = null;

            /// <summary>
            /// Probes the socket with a zero-length write. GetStream throws when the client is not
            /// connected, and any exception closes the connection and reads as false. A null
            /// TcpClient, as after Close, is false without a probe.
            /// </summary>
            bool ICutterConnection.IsValidAndOpen
            {
                get
                {
                    if (TcpClient == null) return false;
                    try
                    {
                        var s = TcpClient.GetStream();
                        if (s == null) return false;
                        s.Write(new byte[0], 0, 0);
                        return TcpClient.GetStream()?.CanRead == true && TcpClient.GetStream()?.CanWrite == true;
                    }
                    catch
                    {
                        cc.Close();
                        return false;
                    }
                }
            }

            bool ICutterConnection.CanWrite => TcpClient?.GetStream()?.CanWrite ?? false;
            bool ICutterConnection.CanRead => TcpClient?.GetStream()?.CanRead ?? false;

            /// <summary>
            /// Leaves TcpClient null, which makes IsValidAndOpen false and makes the next send or
            /// receive reconnect.
            /// </summary>
            void ICutterConnection.Close()
            {
                TcpClient?.Close();
                TcpClient = null;
            }

            /// <summary>
            /// Always closes any current client first; reconnects to the port it was made for.
            /// </summary>
            public async Task<bool> Connect()
            {  // connect with some sort of timeout, c'mon now
                cc.Close();
                this.MaybeLog(() => $"TCPIPConnection1.CreateTcpClientOrTimeout()");
                // The 16384-byte receive buffer size is read back later as ReceiveBufferSize to
                // size the receive buffers.
                var client = await CreateTcpClientOrTimeout(IPAddress, Port, receiveBufferSize: 16384);
                if (client == null)
                {
                    this.MaybeLog(() => $"TCPIPConnection1.CreateTcpClientOrTimeout() - null");
                    return false;
                }
                TcpClient = client;
                return true;
            }

            /// <summary>
            /// Tries the probe first; only a failed probe leads to a full Connect with its 2000 ms
            /// limit.
            /// </summary>
            private async System.Threading.Tasks.Task<bool> ReconnectIfNeeded()
            {
                if (cc.IsValidAndOpen) return true;

                return await Connect();
            }

            /// <summary>
            /// The TcpClient(host, port) constructor connects synchronously, so it runs on the
            /// thread pool and races a delay, 2000 ms by default. Errors from the constructor are
            /// caught inside the task and become null; if the delay wins, the result is null and
            /// the task keeps running.
            /// </summary>
            private static async Task<TcpClient?> CreateTcpClientOrTimeout(string serverIP, int portNumber,
                int receiveBufferSize = 16384,
                int constructorTimeoutInMilliseconds = 2000)
            {
                Task<TcpClient?> makeTcpClientTask = Task.Run(() =>
                {
                    try
                    {
                        return new TcpClient(serverIP, portNumber) { ReceiveBufferSize = receiveBufferSize };
                    }
                    catch (Exception e)
                    {
                        //This exception is raised when server not available or anonther firewall issue
                        Console.WriteLine(e.ToString());
                        return null;
                    }
                });

                Task timeoutTask = Task.Delay(constructorTimeoutInMilliseconds);
                var firstToComplete = await Task.WhenAny(makeTcpClientTask, timeoutTask);
                try
                {
                    if (firstToComplete == makeTcpClientTask && makeTcpClientTask.IsFaulted == false)
                    {
                        return makeTcpClientTask.Result;
                    }
                }
                catch (AggregateException ae)
                {
                    Console.WriteLine("CreateTcpClientOrTimeout caused an exception: Connection refused or Network subsystem is down, or Network is unreachableor No route to host, or The socket has been shut down?");
                    Console.WriteLine(ae.ToString());
                    return null;
                }

                return null;
            }

            async Task<bool> ICutterConnection.SendBytes(byte[] bytesToSend, int? timeoutInMilliseconds)
            {
                return await SendLargeData(bytesToSend, timeoutInMilliseconds);
            }

            /// <summary>
            /// Writes in 8192-byte chunks under one cancellation token, then flushes; 20000 bytes
            /// go out as 8192, 8192 and 3616. For data under 512 bytes the token expires after 30
            /// s, whatever timeout is given; otherwise it expires after timeoutInMs, or after
            /// max(5000, length × 10) ms, which is 200000 ms for 20000 bytes. Cancellation or any
            /// write error is logged and returns false.
            /// </summary>
            private async Task<bool> SendLargeData(byte[] data, int? timeoutInMs = null)
            {
                if (!await ReconnectIfNeeded()) return false;

                try
                {
                    var stream = TcpClient.GetStream();

                    // Send in chunks to avoid buffer overflow
                    int chunkSize = 8192; // 8KB chunks
                    int offset = 0;
                    var defaultTimeoutInMs = Math.Max(DefaultSendTimeoutInMs, data.Length / 100);
                    var timeout = timeoutInMs ?? Math.Max(DefaultSendTimeoutInMs, data.Length * 10);

                    using var timeoutCts = data.Length < 512
                        ? new CancellationTokenSource(TimeSpan.FromSeconds(30)) // cheap sends
                        : new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

                    while (offset < data.Length)
                    {
                        int size = Math.Min(chunkSize, data.Length - offset);
                        await stream.WriteAsync(data, offset, size, timeoutCts.Token);
                        offset += size;
                    }

                    // Flush to ensure all data is sent
                    await stream.FlushAsync(timeoutCts.Token);

                    this.MaybeLog(() => $"SendLargeData({data.Length} bytes)");
                    return true;
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => "SendLargeData failed", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Default timeouts and log formatting shared by both connection classes.
        /// </summary>
        private class TCPIPConnectionBase
        {
            protected int DefaultSendTimeoutInMs => 5000;
            protected int DefaultRecvTimeoutInMs => 5000;

            /// <summary>
            /// Shows printable ASCII 32–126 as characters and every other byte as \x followed by
            /// unpadded uppercase hex, so { 0x52, 0x3B, 0x0D } becomes R;\xD. Arrays of more than
            /// 10 bytes get a |count| prefix such as |12|, and null or empty input gives {none}.
            /// </summary>
            protected static string FriendlyBytes(IEnumerable<byte> bytes, bool showSizeForLargeArrays = true)
            {
                if (bytes == null || bytes.Count() == 0)
                {
                    return "{none}";
                }

                var atHeader = "";
                if (showSizeForLargeArrays && bytes.Count() > 10)
                {
                    atHeader = $"|{bytes.Count()}|";
                }

                return atHeader + string.Join("", bytes.Select((x) => (32 <= x && x <= 126) ? ((char)x).ToString() : $"\\x{x:X}"));
            }
        }
    }
}
