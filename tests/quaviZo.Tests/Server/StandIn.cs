using System.Diagnostics;
using quasaBex.App.Shared.Utility;

namespace quaviZo.Tests.Server;

/// <summary>
/// The server stand-in (stubs/ServerStandIn) as a child process on a free port of 127.0.0.1 that it takes itself
/// and tells on its output, with the app's server setting pointed at it; disposing stops it and clears the setting.
/// </summary>
public sealed class StandIn : IDisposable
{
    readonly Process _process;
    public string Address { get; }
    public string Files { get; } = Directory.CreateTempSubdirectory("standin-files").FullName;
    public HttpClient Client { get; }

    public StandIn()
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "ServerStandIn.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, "--urls", "http://127.0.0.1:0", "--files", Files }, RedirectStandardOutput = true });
        // Kestrel tells the port it took once it listens ("Now listening on: http://127.0.0.1:PORT").
        while (Address == null && _process.StandardOutput.ReadLine() is { } line)
            if (line.IndexOf("Now listening on: ") is >= 0 and var at)
                Address = line[(at + "Now listening on: ".Length)..].Trim();
        if (Address == null) throw new InvalidOperationException("the server stand-in did not start");
        _ = _process.StandardOutput.ReadToEndAsync();
        Client = new HttpClient { BaseAddress = new Uri(Address) };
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

/// <summary>Each server test has its own stand-in (xunit makes the class anew for each test).</summary>
public abstract class StandInTest : IDisposable
{
    protected readonly StandIn server = new();
    public void Dispose() => server.Dispose();
}
