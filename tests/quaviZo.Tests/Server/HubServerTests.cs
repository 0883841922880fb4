using System.Net.Http.Json;
using Cyvarix.Crafting.Services;
using quasaBex.Monitor.ViewModels;

namespace quaviZo.Tests.Server;

public class HubServerTests : StandInTest
{
    [Fact]
    public async Task Online_machines_and_a_machine_status_reach_the_monitor_page()
    {
        var sewable = new[] { new { Id = "get-sewable" } };
        await server.Client.PutAsJsonAsync("/standin/machines/M1", new { name = "Studio", AcceptedMessages = sewable });
        await server.Client.PutAsJsonAsync("/standin/machines/M2", new { name = "Attic", online = "false", AcceptedMessages = sewable });
        await server.Client.PutAsJsonAsync("/standin/machines/M1/status", new { MachineId = "M1", Mode = "embroidery-stitchout", DesignName = "Rose", DesignStitchNumber = 120 });
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Hal", "Hub", "hal@test.local", "Secret#123", "Secret#123");

        var monitor = host.Get<MonitorPageViewModel>();
        try
        {
            monitor.Initialize();
            await TestHost.Until(() => monitor.Machines.Count > 0 && !monitor.GettingMachines);
            var machine = Assert.Single(monitor.Machines);
            Assert.Equal(("M1", "Studio"), (machine.clientId, machine.name));
            // The machine selection popup hands its choice back this way.
            await monitor.OnNavigatedTo(new() { ["SelectedMachine"] = machine });
            await TestHost.Until(() => monitor.Status != null);
            Assert.True(monitor.Status.IsRunning);
            Assert.Equal(("Rose", 120L), (monitor.Status.DesignName, monitor.Status.DesignStitchNumber));
        }
        finally { monitor.Dispose(); }
    }
}
