/*
 * Builds cutter connections over TCP with two ICutterConnection implementations that share default
 * timeouts and a byte formatter from TCPIPConnectionBase. MakeTCPIPConnection creates a
 * TCPIPConnection1 for an IP on a fixed port and tries one connect. That class probes and
 * reconnects on every send and receive, so a connection returned closed can still recover. It
 * keeps at most one background read on the stream: RecvBytes_02 starts or reuses it, its
 * continuation queues the bytes under lock(this), and the receive drains that queue.
 * SuperSimpleTcpConnection instead gathers event-pushed bytes into a locked buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using SuperSimpleTcp;
using System.Threading;

namespace EmbroideryApp.Cutter
{
    public static partial class CutterConnectionFactory
    {
        public static IPreferences Preferences { get; set; }

        /// <summary>
        /// Fixed port used here and by TCPIPConnection1.Connect.
        /// </summary>
        private static int port_number { get { return 8080; } }

        /// <summary>
        /// A failed first connect still returns the object, closed. Its SendBytes and RecvBytes
        /// call ReconnectIfNeeded, so later use can connect.
        /// </summary>
        public static async Task<ICutterConnection> MakeTCPIPConnection(string server_ip, int timeoutInMilliseconds)
        {
            var result = new TCPIPConnection1
            {
                IPAddress = server_ip,
                Port = port_number,
            };

            if (!await result.Connect())
            {
                ((ICutterConnection)result).Close();
            }

            return result;
        }

        #region SuperSimpleTcpConnection
        /// <summary>
        /// Connection built on SimpleTcpClient. The constructor wires DataReceived into the Recv
        /// buffer, so bytes accumulate between calls. Each RecvBytes returns everything buffered so
        /// far, which may be several replies joined or only part of one.
        /// </summary>
        private class SuperSimpleTcpConnection : TCPIPConnectionBase, ICutterConnection
        {
            private Recv _recv;
            internal SimpleTcpClient SimpleTcpClient { get; private set; }

            public SuperSimpleTcpConnection(string ip, int port)
            {
                _recv = new Recv();
                SimpleTcpClient = new SimpleTcpClient(ip, port);
                SimpleTcpClient.Events.DataReceived += (object o, DataReceivedEventArgs e) => { _recv.Receive(e); };
                SimpleTcpClient.Events.Disconnected += (object o, ConnectionEventArgs e) => { };
                SimpleTcpClient.Events.Connected += (object o, ConnectionEventArgs e) => { };
            }

            /// <summary>
            /// Byte accumulator shared by the library's receive event and RecvBytes. Every member
            /// locks the same object, and Receive appends a whole chunk under that lock, so Remove
            /// never splits a chunk.
            /// </summary>
            private class Recv
            {
                private Mutex _mutex = new Mutex();
                private List<byte> _recvBuffer = new List<byte>();

                internal void Receive(DataReceivedEventArgs e)
                {
                    lock (_mutex)
                    {
                        foreach (var x in e.Data)
                        {
                            _recvBuffer.Add(x);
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

                /// <summary>
                /// Copies and clears the buffer in one locked step, so bytes arriving meanwhile go
                /// to the next call.
                /// </summary>
                internal byte[] Remove()
                {
                    lock (_mutex)
                    {
                        var result = _recvBuffer.ToArray();
                        _recvBuffer.Clear();
                        return result;
                    }
                }
            }
            void ICutterConnection.Close()
            {
                SimpleTcpClient.Events.DataReceived -= (object o, DataReceivedEventArgs e) => { _recv.Receive(e); }; ;
                if (SimpleTcpClient.IsConnected) SimpleTcpClient.Disconnect();
            }
            /// <summary>
            /// Reading this property may open a connection as a side effect; it is not a pure
            /// check. A failed connect reads as false.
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
            /// <summary>
            /// These only mirror IsConnected, without the connect attempt that IsValidAndOpen
            /// makes.
            /// </summary>
            bool ICutterConnection.CanWrite => SimpleTcpClient?.IsConnected ?? false;
            bool ICutterConnection.CanRead => SimpleTcpClient?.IsConnected ?? false;
            public Action<string> Logger { get; set; }
            /// <summary>
            /// Connects first if needed and returns null if that fails. Buffered bytes are returned
            /// at once. Otherwise it polls five times at 50 ms, so an empty result comes back as
            /// null after about 250 ms.
            /// </summary>
            async Task<byte[]> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
            {
                try
                {
                    if (!SimpleTcpClient.IsConnected)
                    {
                        try
                        {
                            SimpleTcpClient.Connect();
                        }
                        catch (Exception exConnect)
                        {
                            return null;
                        }
                    }
                    if (!SimpleTcpClient.IsConnected) return null;

                    var recvBufferSize = _recv.GetBufferSize();
                    if (recvBufferSize > 0)
                    {
                        var result = _recv.Remove();
                        this.MaybeLog(() => $"RecvBytes({FriendlyBytes(result)})");
                        return result;
                    }
                    if(recvBufferSize == 0)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            await Task.Delay(50);
                            if (_recv.GetBufferSize() > 0)
                            {
                                var result = _recv.Remove();
                                this.MaybeLog(() => $"RecvBytes({FriendlyBytes(result)})");
                                return result;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => $"RecvBytes()", ex);
                    return null;
                }
                return null;
            }
            /// <summary>
            /// Completion is judged from the library's DataSent event, not from SendAsync alone.
            /// The handler counts the send only when BytesSent equals the full array length, and
            /// then pulses the monitor.
            /// </summary>
            async Task<bool> ICutterConnection.SendBytes(byte[] bytesToSend, int? timeoutInMilliseconds)
            {
                if (!SimpleTcpClient.IsConnected)
                {
                    try
                    {
                        SimpleTcpClient.Connect();
                    }
                    catch (Exception exConnect)
                    {
                        return false;
                    }
                }
                if (!SimpleTcpClient.IsConnected) return false;

                int bytesSent = 0;
                var monitor = new object();

                EventHandler<DataSentEventArgs> sentHandler = (object sender, DataSentEventArgs e) =>
                {
                    if (e.BytesSent == bytesToSend.Length)
                    {
                        lock (monitor)
                        {
                            Interlocked.Increment(ref bytesSent);
                            Monitor.Pulse(monitor);
                        }
                    }
                };
                try
                {
                    // Subscribed before SendAsync so this send's event cannot be missed. It is
                    // removed in finally so later sends don't run this handler.
                    SimpleTcpClient.Events.DataSent += sentHandler;
                    this.MaybeLog(() => $"SendBytes({FriendlyBytes(bytesToSend)})");
                    await SimpleTcpClient.SendAsync(bytesToSend);
                    // Create a task and wait for it to complete
                    var handlerComplete = await Task.Run(() =>
                    {
                        var pollingFrequency = 100; // milliseconds
                        // Turns the timeout into 100 ms waits, rounding up: the 5000 ms default
                        // gives 50 waits, and 250 ms gives ceil(2.5) = 3.
                        var iterationsCount = (int)Math.Ceiling((double)((timeoutInMilliseconds ?? DefaultSendTimeoutInMs)) / pollingFrequency);
                        for (int i = 0; i < iterationsCount; i++)
                        {
                            lock (monitor)
                            {
                                // Checked under the lock before each wait, so a pulse that came
                                // before the wait began is still seen.
                                if (bytesSent > 0) return true;
                                if (Monitor.Wait(monitor, pollingFrequency)) return true;
                            }
                        }
                        return false;
                    });
                    // True only if the full-length DataSent event arrived within the computed
                    // number of waits.
                    return handlerComplete;
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => $"SendBytes({FriendlyBytes(bytesToSend)})", ex);
                    return false;
                }
                finally
                {
                    SimpleTcpClient.Events.DataSent -= sentHandler;
                }
            }
        }
        #endregion
        /// <summary>
        /// Connection over a raw TcpClient. Every send and receive first probes the socket through
        /// IsValidAndOpen and reconnects when the probe fails. Close drops the client, so the next
        /// probe reports false.
        /// </summary>
        private class TCPIPConnection1 : TCPIPConnectionBase, ICutterConnection
        {
            public string IPAddress { get; set; } = String.Empty;

            public int Port { get; set; } = 8080;

            public Action<string> Logger { get; set; }

            private ICutterConnection cc => this;

            bool ICutterConnection.IsValidAndOpen
            {
                get
                {
                    // The zero-length write below is the probe. Any exception from getting the
                    // stream or writing closes the client and reports false.
                    if (this.TcpClient == null) return false;
                    try
                    {
                        var stream = this.TcpClient.GetStream();
                        if (stream == null) return false;

                        stream.Write(new byte[0], 0, 0);

                        return this.TcpClient.GetStream()?.CanRead == true && this.TcpClient.GetStream()?.CanWrite == true;
                    }
                    catch
                    {
                        cc.Close();
                        return false;
                    }
                }
            }
            /// <summary>
            /// With no client, both report false.
            /// </summary>
            bool ICutterConnection.CanWrite => TcpClient?.GetStream()?.CanWrite == true;
            bool ICutterConnection.CanRead => TcpClient?.GetStream()?.CanRead == true;
            private TcpClient TcpClient { get; set; }
            void ICutterConnection.Close()
            {
                TcpClient?.Close();
                TcpClient = null;
            }

            /// <summary>
            /// The write is bounded by a cancellation token set to the given timeout (5000 ms by
            /// default), and the flush gets 250 ms. Any exception, including a cancellation raised
            /// through the await, is logged and yields false.
            /// </summary>
            async Task<bool> ICutterConnection.SendBytes(byte[] bytesToSend, int? timeoutInMilliseconds)
            {
                if (!await ReconnectIfNeeded()) return false;

                try
                {
                    var nwStream = TcpClient.GetStream();
                    using (var cancelSource1 = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeoutInMilliseconds ?? DefaultSendTimeoutInMs)))
                    {
                        var writeTask = nwStream.WriteAsync(bytesToSend, 0, bytesToSend.Length, cancelSource1.Token);
                        await writeTask;
                        if (writeTask.IsCanceled)
                        {
                            this.MaybeLog(() => $"SendBytes({FriendlyBytes(bytesToSend)}) - cancelled (timeout)");
                            return false;
                        }
                        using (var cancelSource2 = new CancellationTokenSource(TimeSpan.FromMilliseconds(250)))
                        {
                            await nwStream.FlushAsync(cancelSource2.Token);
                            this.MaybeLog(() => $"SendBytes({FriendlyBytes(bytesToSend)})");
                            return writeTask.IsCompleted;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => $"SendBytes({bytesToSend}", ex);
                    return false;
                }
            }
            /// <summary>
            /// Receives go through RecvBytes_02, which uses the pending-read state below.
            /// </summary>
            async Task<byte[]> ICutterConnection.RecvBytes(int? timeoutInMilliseconds)
            {
                return await RecvBytes_02(timeoutInMilliseconds);
            }
            (Task, int)? recvTask;
            /// <summary>
            /// Static and incremented atomically, so each background read across all instances gets
            /// a distinct id. The id appears in logs and lets a continuation check that recvTask
            /// still belongs to it.
            /// </summary>
            private static int _recvCounter = 0;

            /// <summary>
            /// Chunks from finished background reads. SpinupReadAsync's continuation fills it and
            /// WriteReceivedBytes empties it, both under lock(this).
            /// </summary>
            private Queue<byte[]> _readDataQueue = new Queue<byte[]>();
            async Task<byte[]> RecvBytes_01(int? timeoutInMilliseconds)
            {
                if (!await ReconnectIfNeeded()) return null;

                var rcvBufferSize = TcpClient.ReceiveBufferSize;
                var bytesResult = new List<byte>() { Capacity = rcvBufferSize };
                var buffer = new byte[rcvBufferSize];
                try
                {
                    var nwStream = TcpClient.GetStream();

                    // If rcvBufferSize has been sent, there may be more bytes so try again
                    var continueLoop = true;
                    var loopCounter = -1;
                    while (continueLoop)
                    {
                        loopCounter++;
                        int bytesRead = -1;
                        try
                        {
                            var timeout = timeoutInMilliseconds ?? this.DefaultRecvTimeoutInMs;
                            var readCounter = Interlocked.Increment(ref _recvCounter);
                            ///////////////////////////////////////
                            this.MaybeLog(() => $"Start ReadAsync {readCounter}");
                            var recvTask = nwStream.ReadAsync(buffer, 0, rcvBufferSize);
                            await Task.WhenAny(recvTask, Task.Delay(timeout));
                            if (!recvTask.IsCompleted)
                            {
                                // It timed out
                                bytesRead = 0;
                                this.MaybeLog(() => $"End ReadAsync {readCounter} - {0} - timeout");
                            }
                            else
                            {
                                bytesRead = recvTask.Result;
                                this.MaybeLog(() => $"End ReadAsync {readCounter} - {recvTask.Result}");
                            }
                            /////////////////////////////////////////
                        }
                        catch (Exception ex)
                        {
                            this.MaybeLogException(() => $"RecvBytes()", ex);
                            bytesRead = -1;
                        }
                        if (bytesRead < 0) break;

                        this.MaybeLog(() => $"RecvBytes({FriendlyBytes(buffer.Take(bytesRead))})");
                        foreach (var b in buffer.Take(bytesRead))
                            bytesResult.Add(b);

                        if (bytesRead == 0 && loopCounter == 0)
                        {
                            // We don't recall the precise circumstances that require this, simulated as the ProbeStatus while a job is playing.
                            // There's some data that we need but we can only get it by giving the device some time?
                            await Task.Delay(200);
                        }
                        else if (bytesRead < rcvBufferSize)
                        {
                            // We've definitely received all that has been written to the socket at this moment in time
                            continueLoop = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.MaybeLogException(() => $"RecvBytes()", ex);
                }
                return bytesResult.Count == 0 ? null : bytesResult.ToArray();
            }

            /// <summary>
            /// Runs at most two rounds. Round 0 waits up to the timeout (5000 ms when null) or
            /// until the pending read finishes. If that round collected bytes, round 1 waits 50 ms
            /// for trailing data and then stops. Example: a 12-byte reply arriving after 30 ms ends
            /// round 0 at 30 ms. Round 1 starts a fresh read that finds nothing in 50 ms, so 12
            /// bytes are returned, and that read stays pending for the next call. If nothing
            /// arrives, null is returned.
            /// </summary>
            private async Task<byte[]> RecvBytes_02(int? timeoutInMilliseconds)
            {
                if (!await ReconnectIfNeeded()) return null;

                var rcvBufferSize = TcpClient.ReceiveBufferSize;
                var bytesResult = new List<byte>() { Capacity = rcvBufferSize };
                var stillReceivingStuff = true;
                for (int counter = 0; stillReceivingStuff; counter++)
                {
                    stillReceivingStuff = false;

                    try
                    {
                        var nwStream = TcpClient.GetStream();

                        // A new read starts only when none is pending or the last one is over
                        // (done, faulted or cancelled: a read that finished before SpinupReadAsync
                        // stored it is not cleared by its continuation); a read that is still
                        // running is reused, so two reads never compete for the stream.
                        if (!recvTask.HasValue || recvTask.Value.Item1?.IsCompleted == true)
                        {
                            var readCounter = Interlocked.Increment(ref _recvCounter);

                            this.MaybeLog(() => $"Start ReadAsync @{readCounter}");
                            SpinupReadAsync(nwStream, readCounter, rcvBufferSize);
                        }
                        else
                        {
                            this.MaybeLog(() => $"Reusing existing ReadAsync @{recvTask?.Item2 ?? -1}");
                        }
                        // Do a small delay, this can take several miliseconds but even if that's not the case
                        // we want to emulate the pre-spinup-readsync behavior which at worst would take 50 mss to
                        // return if there wasn't anything available to read
                        Task readStreamTask = recvTask?.Item1;
                        int delay = 50;
                        if (counter == 0)
                        {
                            // Only the first round uses the caller's timeout; the later round
                            // keeps the 50 ms set above.
                            delay = timeoutInMilliseconds ?? this.DefaultSendTimeoutInMs;
                        }
                        // readStreamTask is the continuation, not the raw read. Once it finishes,
                        // its bytes are already queued for the drain below.
                        if (readStreamTask == null)
                            await Task.Delay(delay);
                        else
                            await Task.WhenAny(Task.Delay(delay), readStreamTask);

                        // Same lock as the continuation's enqueue, so the drain sees only whole
                        // chunks.
                        lock (this)
                        {
                            if (this.WriteReceivedBytes(bytesResult) && counter == 0)
                            {
                                // We want to give it one more chance in case the async read actually returns any useful data
                                // This might happen if the above delay wasn't enough time, although this scenario shouldn't happen
                                // due to the nature of this algorithm
                                stillReceivingStuff = true;
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.MaybeLogException(() => $"RecvBytes()", ex);
                    }

                    // Reached after a round with no data, after round 1, or after an exception.
                    // Bytes gathered so far are kept.
                    break;
                }
                return bytesResult.Count == 0 ? null : bytesResult.ToArray();
            }

            /// <summary>
            /// Starts one ReadAsync into a fresh buffer and stores its continuation and id in
            /// recvTask. The continuation queues the bytes actually read; a 0-byte read queues an
            /// empty array, which WriteReceivedBytes skips. It then clears recvTask only if it
            /// still holds this read's id, so a newer pending read is kept.
            /// </summary>
            private void SpinupReadAsync(NetworkStream nwStream, int readCounter, int rcvBufferSize)
            {
                var buffer = new byte[rcvBufferSize];

                var weakSelf = new WeakReference<TCPIPConnection1>(this);

                var readTask = nwStream.ReadAsync(buffer, 0, rcvBufferSize).ContinueWith(
                    (Task<int> val) =>
                    {
                        if (val.IsCompleted)
                        {
                            lock (this)
                            {
                                this._readDataQueue.Enqueue(buffer.Take(val.Result).ToArray());
                            }
                            this.MaybeLog(() => $"ReadSync @{readCounter} succeeded with {val.Result} bytes.");
                        }
                        else
                        {
                            lock (this)
                            {
                                // Add empty bytes to end to signify read completed but with a problem
                                this._readDataQueue.Enqueue(new byte[0]);
                            }
                            this.MaybeLog(() => $"ReadSync @{readCounter} failed.");
                        }
                        if (weakSelf.TryGetTarget(out TCPIPConnection1 self) && recvTask.HasValue)
                        {
                            // Wrapped in recvTask.HasValue & timestamp conditions because we might be racing with the next read
                            if (recvTask.Value.Item2 == readCounter)
                                self.recvTask = null;
                        }
                    }
                    );
                recvTask = (readTask, readCounter);
            }

            /// <summary>
            /// Moves every queued chunk into bytesResult in order, skips null or empty chunks, and
            /// reports whether any byte was added. Its only caller already holds lock(this).
            /// </summary>
            private bool WriteReceivedBytes(List<byte> bytesResult)
            {
                bool wroteSomething = false;
                while (_readDataQueue.Count > 0)
                {
                    var bytes = _readDataQueue.Dequeue();
                    if (bytes == null || bytes.Length == 0)
                        continue;
                    foreach (var x in bytes)
                    {
                        bytesResult.Add(x);
                        wroteSomething = true;
                    }
                }
                return wroteSomething;
            }

            /// <summary>
            /// Always drops the current client first, then tries a new one with a 16384-byte
            /// receive buffer and a 2000 ms deadline. On failure, TcpClient stays null.
            /// </summary>
            public async Task<bool> Connect()
            {
                this.cc.Close();
                this.MaybeLog(() => $"TCPIPConnection1.CreateTcpClientOrTimeout()");
                var tc = await TCPIPConnection1.CreateTcpClientOrTimeout(this.IPAddress, CutterConnectionFactory.port_number, receiveBufferSize: 16384, constructorTimeoutInMilliseconds: 2000);
                if (tc == null)
                {
                    this.MaybeLog(() => $"TCPIPConnection1.CreateTcpClientOrTimeout() - null");
                    return false;
                }
                this.TcpClient = tc;
                return true;
            }

            /// <summary>
            /// Probes the existing socket first, so a live connection is reused and a broken one is
            /// replaced.
            /// </summary>
            private async Task<bool> ReconnectIfNeeded()
            {
                if (cc.IsValidAndOpen) return true;

                return await Connect();
            }
            /// <summary>
            /// The TcpClient constructor connects synchronously, so it runs on the thread pool and
            /// races a delay. Null comes back when the constructor throws, which is caught and
            /// printed inside the task, or when the deadline fires first.
            /// </summary>
            private static async Task<TcpClient> CreateTcpClientOrTimeout(string serverIP, int portNumber, int receiveBufferSize = 16384, int constructorTimeoutInMilliseconds = 2000)
            {
                var makeTcpClientTask = Task.Run(() =>
                {
                    try
                    {
                        return new TcpClient(serverIP, portNumber) { ReceiveBufferSize = receiveBufferSize };
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"{ex}");
                        return null;
                    }
                }
                );

                // Whichever task finishes first decides the outcome. A constructor still running
                // at the deadline is not awaited further.
                var deadLinedTask = await Task.WhenAny(makeTcpClientTask, Task.Delay(constructorTimeoutInMilliseconds));

                try
                {
                    if (deadLinedTask == makeTcpClientTask && !makeTcpClientTask.IsFaulted)
                    {
                        /// We got it.  We're done.
                        return makeTcpClientTask.Result;
                    }
                }
                catch (AggregateException ex)
                {
                    Console.WriteLine("CreateTcpClientOrTimeout caused an exception: Connection refused or Network subsystem is down, or Network is unreachableor No route to host, or The socket has been shut down?");
                    Console.WriteLine($"{ex}");
                    return null;
                }

                /// If we got this far we don't have a client.
                /// - The timeout may have fired or
                /// - We may have made an unrelated network connection most recently
                return null;
            }
        }

        /// <summary>
        /// Shared defaults for both connection types: 5000 ms for send and receive when callers
        /// pass null, plus a byte formatter for log lines.
        /// </summary>
        private class TCPIPConnectionBase
        {
            protected int DefaultSendTimeoutInMs
            {
                get { return 5000; }
            }

            protected int DefaultRecvTimeoutInMs
            {
                get { return 5000; }
            }

            /// <summary>
            /// Bytes 32 to 126 appear as characters and all others as \x plus unpadded hex; arrays
            /// over 10 bytes get a |count| prefix. For example, 0x52, 0x0A gives R\xA, and null or
            /// empty input gives {none}.
            /// </summary>
            protected static string FriendlyBytes(IEnumerable<byte> bytes, bool showSizeForLargeArrays = true)
            {
                if (bytes == null || bytes.Count() == 0)
                    return "{none}";
                var sizeString = "";
                if (showSizeForLargeArrays && bytes.Count() > 10)
                    sizeString = $"|{bytes.Count()}|";
                return sizeString + String.Join("", bytes.Select(x => (32 > x || x > 126) ? String.Format("\\x{0:X}", x) : ((char)x).ToString()));

            }
        }
    }
}
