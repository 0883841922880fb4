using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using quasaBex.App.Shared.Utility;

namespace quaviZo.Tests.Server;

/// <summary>
/// The server stand-in (stubs/ServerStandIn) as a child process on a free port of 127.0.0.1, with the app's server
/// setting pointed at it; disposing stops it and clears the setting.
/// </summary>
public sealed class StandIn : IDisposable
{
    readonly Process _process;
    public string Address { get; }
    public string Files { get; } = Directory.CreateTempSubdirectory("standin-files").FullName;
    public HttpClient Client { get; }

    public StandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        var dll = Path.Combine(AppContext.BaseDirectory, "ServerStandIn.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, "--urls", Address, "--files", Files }, RedirectStandardOutput = true });
        _process.BeginOutputReadLine();
        Client = new HttpClient { BaseAddress = new Uri(Address) };
        for (var i = 0; ; i++)
        {
            try { Client.GetAsync("/api/v1/categories").Result.EnsureSuccessStatusCode(); break; }
            catch when (i < 200 && !_process.HasExited) { Thread.Sleep(50); }
        }
        Environment.SetEnvironmentVariable(ServerAddress.Variable, Address);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(ServerAddress.Variable, null);
        _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
        Client.Dispose();
    }
}
