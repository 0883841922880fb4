// Stand-in for the SuperSimpleTcp package: only the members SuperSimpleTcpConnection (Cyvarix.Crafting.Cutter) calls,
// handed on to System.Net.Sockets.TcpClient.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SuperSimpleTcp
{
    public class ConnectionEventArgs : EventArgs { }

    public class DataReceivedEventArgs : EventArgs
    {
        public ArraySegment<byte> Data { get; init; }
    }

    public class DataSentEventArgs : EventArgs
    {
        public long BytesSent { get; init; }
    }

    public class SimpleTcpClientEvents
    {
        public event EventHandler<ConnectionEventArgs> Connected;
        public event EventHandler<ConnectionEventArgs> Disconnected;
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<DataSentEventArgs> DataSent;

        internal void OnConnected(object s) => Connected?.Invoke(s, new ConnectionEventArgs());
        internal void OnDisconnected(object s) => Disconnected?.Invoke(s, new ConnectionEventArgs());
        internal void OnDataReceived(object s, ArraySegment<byte> d) => DataReceived?.Invoke(s, new DataReceivedEventArgs { Data = d });
        internal void OnDataSent(object s, long n) => DataSent?.Invoke(s, new DataSentEventArgs { BytesSent = n });
    }

    public class SimpleTcpClient : IDisposable
    {
        private readonly string _ip;
        private readonly int _port;
        private TcpClient _client;

        public SimpleTcpClient(string ipOrHostname, int port)
        {
            _ip = ipOrHostname;
            _port = port;
        }

        public SimpleTcpClientEvents Events { get; } = new SimpleTcpClientEvents();

        public bool IsConnected => _client?.Connected ?? false;

        /// <summary>
        /// Connects and starts a background loop that raises DataReceived for every read; throws
        /// when the server cannot be reached, as the package does.
        /// </summary>
        public void Connect()
        {
            var client = new TcpClient();
            client.Connect(_ip, _port);
            _client = client;
            Events.OnConnected(this);
            _ = Task.Run(() => ReadLoop(client));
        }

        private async Task ReadLoop(TcpClient client)
        {
            var buffer = new byte[65536];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    Events.OnDataReceived(this, new ArraySegment<byte>(buffer, 0, n));
                }
            }
            catch (Exception) { }
            if (_client == client) Disconnect();
        }

        public async Task SendAsync(byte[] data)
        {
            // Sending while not connected fails here with a NullReferenceException; the package
            // throws an IOException instead.
            await _client.GetStream().WriteAsync(data, 0, data.Length);
            Events.OnDataSent(this, data.Length);
        }

        public void Disconnect()
        {
            var client = _client;
            _client = null;
            if (client == null) return;
            client.Close();
            Events.OnDisconnected(this);
        }

        public void Dispose() => Disconnect();
    }
}
