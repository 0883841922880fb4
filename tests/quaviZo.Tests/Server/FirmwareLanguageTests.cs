using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using CutterStandIn;

namespace quaviZo.Tests.Server;

public class FirmwareLanguageTests(StandIn server) : IClassFixture<StandIn>
{
    /// <summary>
    /// The language popup lists the languages the update server gives for its firmware, and names the machine's own
    /// (its BD:50 answer "2,1") by them; "2.500" counts as newer than the machine's "V2.400".
    /// </summary>
    [Fact]
    public async Task The_language_popup_lists_the_firmware_languages_and_names_the_machines_own()
    {
        // Firmware for a model lives in a folder named after it, and each file is named by its
        // version.
        var folder = Directory.CreateDirectory(Path.Combine(server.Files, "updatecheck", "momento2")).FullName;
        File.WriteAllText(Path.Combine(folder, "2.500.bin"), "FIRMWARE-2.500;");
        // "order" sets the list order, and the popup shows each language by its "english_name".
        File.WriteAllText(Path.Combine(folder, "languages.json"), """{ "en": { "order": 1, "english_name": "English" }, "de": { "order": 2, "english_name": "German" }, "fr": { "order": 3, "english_name": "French" } }""");
        using var machine = new CutterMachine(0).Start();
        // port_number is static and shared by every test. It points at the local machine here and
        // goes back to 8080 in finally.
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            var item = new CraftingMachinesItem { LastKnownIPAddress = "127.0.0.1", ConnectionType = CraftingMachineConnectionType.wifi };
            var parameters = new Dictionary<string, object> { ["MachineGetter"] = (Func<Task<CraftingMachinesItem>>)(() => Task.FromResult(item)), [CraftingFirmwareUpdatePopupViewModel.FirmwareLanguageKey] = "Language" };
            var popup = await (await TestHost.App).InvokeAsync(() => new CraftingMachineLanguagePopup(parameters, _ => { }));
            var vm = popup.ViewModel;
            // The popup loads the machine's languages in the background, so the test waits for a
            // selection.
            await TestHost.Until(() => vm.SelectedLanguage != null);
            Assert.Equal(["English", "German", "French"], vm.LanguageItems.Select(l => l.Text));
            // The machine's "2,1" is read through the "order" values: 2 is German and 1 is
            // English, in that order.
            Assert.Equal(["German", "English"], vm.FirmwareLanguages);
            Assert.Equal(("German", "2.500"), (vm.SelectedLanguage.Text, vm.LatestSoftwareVersion));
        }
        finally { CutterConnectionFactory.port_number = 8080; }
    }
}
