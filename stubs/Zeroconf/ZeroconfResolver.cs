// Stand-in for the Zeroconf package's resolver: one multicast DNS PTR query (RFC 6762) for the
// service type on 224.0.0.251:5353 through the BCL's UdpClient; every answer naming an instance
// of that type becomes a host. A scan that hears nothing gives an empty list.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zeroconf;

public interface IZeroconfHost
{
    string DisplayName { get; }
    string IPAddress { get; }
}

public static class ZeroconfResolver
{
    record Host(string DisplayName, string IPAddress) : IZeroconfHost;

    static readonly IPEndPoint MulticastEndPoint = new(System.Net.IPAddress.Parse("224.0.0.251"), 5353);

    /// <summary>Asks for instances of protocol (e.g. "_http._tcp.local."), listening scanTime (2 s by default)
    /// per try; a try that hears nothing is repeated after retryDelayMilliseconds, retries times in all.</summary>
    public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default,
        int retries = 2, int retryDelayMilliseconds = 2000, CancellationToken cancellationToken = default)
    {
        var name = protocol.TrimEnd('.');
        if (scanTime == default)
            scanTime = TimeSpan.FromSeconds(2);
        for (var attempt = 0; ; attempt++)
        {
            var hosts = await QueryAsync(name, scanTime, cancellationToken);
            if (hosts.Count > 0 || attempt + 1 >= retries)
                return hosts;
            await Task.Delay(retryDelayMilliseconds, cancellationToken);
        }
    }

    static async Task<IReadOnlyList<IZeroconfHost>> QueryAsync(string service, TimeSpan scanTime, CancellationToken token)
    {
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udp.Client.Bind(new IPEndPoint(System.Net.IPAddress.Any, 0));
        var query = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 }; // id 0, one question
        foreach (var label in service.Split('.'))
        {
            query.Add((byte)label.Length);
            query.AddRange(Encoding.UTF8.GetBytes(label));
        }
        query.AddRange(new byte[] { 0, 0, 12, 0, 1 }); // end of name, type PTR, class IN
        await udp.SendAsync(query.ToArray(), MulticastEndPoint, token);

        var hosts = new List<IZeroconfHost>();
        using var scan = CancellationTokenSource.CreateLinkedTokenSource(token);
        scan.CancelAfter(scanTime);
        try
        {
            while (true)
            {
                var reply = await udp.ReceiveAsync(scan.Token);
                foreach (var (name, address) in ReadInstances(reply.Buffer, service))
                {
                    var host = new Host(name, address ?? reply.RemoteEndPoint.Address.ToString());
                    if (!hosts.Contains(host))
                        hosts.Add(host);
                }
            }
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested) { }
        return hosts;
    }

    /// <summary>The instance names of PTR answers for service, each with the first A record's address in the packet.</summary>
    static List<(string Name, string Address)> ReadInstances(byte[] packet, string service)
    {
        var found = new List<string>();
        string address = null;
        try
        {
            int pos = 12, questions = packet[4] << 8 | packet[5];
            int records = (packet[6] << 8 | packet[7]) + (packet[8] << 8 | packet[9]) + (packet[10] << 8 | packet[11]);
            for (var i = 0; i < questions; i++) { ReadName(packet, ref pos); pos += 4; }
            for (var i = 0; i < records; i++)
            {
                var owner = ReadName(packet, ref pos);
                int type = packet[pos] << 8 | packet[pos + 1], length = packet[pos + 8] << 8 | packet[pos + 9];
                var data = pos + 10;
                if (type == 12 && string.Equals(owner, service, StringComparison.OrdinalIgnoreCase))
                {
                    var target = ReadName(packet, ref data);
                    found.Add(target.EndsWith("." + service, StringComparison.OrdinalIgnoreCase) ? target[..^(service.Length + 1)] : target);
                }
                else if (type == 1 && length == 4 && address == null)
                    address = new IPAddress(packet.AsSpan(pos + 10, 4)).ToString();
                pos += 10 + length;
            }
        }
        catch (IndexOutOfRangeException) { } // a cut-off packet: keep what was read
        return found.Select(n => (n, address)).ToList();
    }

    static string ReadName(byte[] packet, ref int pos)
    {
        var labels = new List<string>();
        int at = pos, hops = 0;
        var jumped = false;
        while (packet[at] != 0)
        {
            if ((packet[at] & 0xC0) == 0xC0)
            {
                if (!jumped) pos = at + 2;
                jumped = true;
                at = (packet[at] & 0x3F) << 8 | packet[at + 1];
                if (++hops > 64) throw new IndexOutOfRangeException();
                continue;
            }
            labels.Add(Encoding.UTF8.GetString(packet, at + 1, packet[at]));
            at += packet[at] + 1;
        }
        if (!jumped) pos = at + 1;
        return string.Join(".", labels);
    }
}
