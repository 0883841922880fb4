using System.Globalization;
using CraftingDocumentNS;
using Cyvarix.Crafting;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Services;
using CutterStandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using SkiaSharp;

namespace quaviZo.Tests.Crafting;

public class CraftingServiceJobTests
{
    /// <summary>The test's own call that makes the user paid for the given features.</summary>
    static Task SetPaid(params string[] features) => TestHost.Get<IOfflineService>().UpdateUserSubscriptionsAsync(new User
    {
        PurchasedSubscriptions = [new() { SubscribedDate = DateTime.Now.AddDays(-2), ExpirationDate = DateTime.Now.AddDays(30), Access = features }],
    });

    [Fact]
    public async Task Ccm_saved_through_AppFileService_reads_back_and_joins_the_recent_files()
    {
        await TestHost.App;
        var doc = CraftingDocumentNS.CraftingDocument.Create();
        // A 300 mm document with one path, saved back to CCM text for the file service.
        doc.OpenCCM(new MemoryStream("<ccm version='1.0' width='300mm' height='300mm'><path d='M0,0 L10,0 L10,10 Z' fill='#ff0000' material-color='#ff0000'/></ccm>"u8.ToArray()));
        var ccm = doc.SaveCCM();

        // The extension is given without its dot and the file type filter with it.
        var saved = await TestHost.Get<IAppFileService>().SaveFile(System.Text.Encoding.UTF8.GetBytes(ccm), "Project A", "ccm", new List<string> { ".ccm" });
        Assert.True(saved.IsSuccessful);
        // Only the file name is checked, since the file service picks the folder.
        Assert.EndsWith("Project A.ccm", saved.FilePath);
        var reopened = CraftingDocumentNS.CraftingDocument.Create();
        using (var stream = File.OpenRead(saved.FilePath))
            reopened.OpenCCM(stream);
        Assert.Single(reopened.Elements);

        // As the canvas autosaves and then saves a project.
        var recent = TestHost.Get<IRecentFilesService>();
        var id = Guid.NewGuid().ToString();
        // The autosave call gives the path, and the test writes the project there as the canvas
        // would.
        File.WriteAllText(recent.SaveAutoSaveFile("Project A", DateTime.Now, id), ccm);
        Assert.True(recent.HasAutoSaveFile(id));
        // Moving a project to the recent files removes its autosave.
        Assert.True(recent.MoveToRecentFilesFolder(id));
        Assert.False(recent.HasAutoSaveFile(id));
        // Other tests' projects may be listed too, so this one is picked by its id.
        var card = Assert.Single(await recent.GetLocalFiles(), c => c.FileId == id);
        Assert.Equal("Project A", card.Title);
        recent.UpdateFileAsSynchronized(id, "vault-1");
        Assert.Equal("vault-1", recent.GetRecentFileUploadId(id));
        // A deleted file must also leave the vault search results built from the recent list.
        recent.DeleteFile(id);
        Assert.DoesNotContain(recent.GetRecentFilesAsVaultSearchResult().results, f => f.id == id);
    }

    [Fact]
    public async Task I18n_gives_the_string_of_the_chosen_language_and_the_key_when_missing()
    {
        await TestHost.App;
        var i18n = TestHost.Get<II18n>();
        Assert.Equal("Back", i18n.GetString("common_label_back", new CultureInfo("en")));
        // A language without its own file falls back to the default language.
        Assert.Equal("Back", i18n.GetString("common_label_back", new CultureInfo("sv")));
        // A key with no string comes back unchanged.
        Assert.Equal("no_such_key", i18n.GetString("no_such_key", new CultureInfo("en")));
    }

    [Fact]
    public async Task Fonts_listed_without_subscription_and_the_materials()
    {
        await TestHost.App;
        // An installed font pack (as the font downloader leaves it), made from a system font.
        using var typeface = SKTypeface.Default;
        using var data = typeface.OpenStream(out _);
        var folder = TestHost.Get<ICraftingFontDownloaderService>().CraftingFontLocation;
        var bytes = new byte[data.Length];
        data.Read(bytes, bytes.Length);
        File.WriteAllBytes(Path.Combine(folder, "pack.ttf"), bytes);
        // The font list file as the downloader leaves it, naming the font file, its feature and
        // its family key.
        File.WriteAllText(Path.Combine(folder, "font-style-list.json"), JsonConvert.SerializeObject(new
        {
            fonts = new[] { new Dictionary<string, string> { ["filename"] = "pack.ttf", ["style"] = "Regular", ["style-name-key"] = "regular", ["feature"] = "crafting-pack", ["family"] = "Pack", ["family-key"] = "pack" } },
        }));
        var fonts = TestHost.Get<ICraftingFontProvider>();
        fonts.ReenumerateFonts();
        // Kept so the finally block puts the user back as found for other tests.
        var kept = await TestHost.Get<IOfflineService>().GetUserSubscriptionsAsync(); // the user as the test found it
        try
        {
            await fonts.UpdateCraftingFontsFeature();
            // Without the font feature no installed family is listed; once paid, family key "pack"
            // is listed as "installed-pack".
            Assert.DoesNotContain(fonts.GetFonts(), f => f.font_family_key.StartsWith("installed"));
            await SetPaid("crafting-fonts");
            await fonts.UpdateCraftingFontsFeature();
            Assert.Contains(fonts.GetFonts(), f => f.font_family_key == "installed-pack");
        }
        finally
        {
            await TestHost.Get<IOfflineService>().UpdateUserSubscriptionsAsync(kept);
            // Run again after the user is restored, so the provider's list matches the unpaid user
            // for later tests.
            await fonts.UpdateCraftingFontsFeature();
        }

        var materials = TestHost.Get<ICraftingMaterialsService>().GetCraftingMaterialSettings();
        Assert.Contains(materials, m => m.NameKey == "copy-paper" && m.FamilyKey == "paper" && m.BladeKey == "cut40");
        Assert.NotEmpty(TestHost.Get<ICraftingMaterialsService>().GetCraftingPenTypeSettings());
    }

    [Fact]
    public async Task Unpaid_by_default_and_a_paid_only_function_stays_closed()
    {
        await TestHost.App;
        var subscription = (SubscriptionService)TestHost.Get<ISubscriptionService>();
        Assert.False(await subscription.CheckForChangesAsync()); // no server answer: nothing changes
        Assert.False(await AllowFunction.AllowBySubscriptionOnly("emb-wizard-qrcode"));
        var kept = await TestHost.Get<IOfflineService>().GetUserSubscriptionsAsync();
        try
        {
            await SetPaid("emb-wizard-qrcode");
            Assert.True(await AllowFunction.AllowBySubscriptionOnly("emb-wizard-qrcode"));
            // Paying for one feature opens no other.
            Assert.False(await AllowFunction.AllowBySubscriptionOnly("crafting-fonts"));
        }
        finally
        {
            await TestHost.Get<IOfflineService>().UpdateUserSubscriptionsAsync(kept);
        }
    }
}

// The cutter stand-in's port is process-wide (CutterConnectionFactory.port_number).
[Collection("Cutter")]
public class CraftingMachineJobTests
{
    [Fact]
    public async Task Machines_kept_in_preferences_and_info_read_from_the_machine()
    {
        await TestHost.App;
        var machines = TestHost.Get<ICraftingMachinesService>();
        // A fresh service over the same preferences, so the checks read what was stored, not what
        // is held in memory.
        ICraftingMachinesService ReadBack() => new CraftingMachinesService(TestHost.Get<IPreferences>(), TestHost.Get<IMomentoUsbFactory>());

        var added = machines.AddOrMergeMachine(new CraftingMachinesItem { MachineName = "Cutter", MacAddress = "aa:bb:cc:dd:ee:ff", LastKnownIPAddress = "127.0.0.1", ConnectionType = CraftingMachineConnectionType.wifi });
        machines.SetDefaultMachine(added);
        added.MachineName = "Studio";
        // Renaming only counts once the machine is replaced in the store.
        machines.ReplaceMachine(added);
        var stored = Assert.Single(ReadBack().Machines);
        Assert.Equal(("Studio", "127.0.0.1", true), (stored.MachineName, stored.LastKnownIPAddress, stored.IsDefault));

        using (var machine = new CutterMachine(0).Start())
        {
            CutterConnectionFactory.port_number = machine.Port;
            try
            {
                var (status, info) = await machines.CollectMachineInfo(stored);
                Assert.Equal(CraftingMachinesInfoStatus.ok, status);
                Assert.Equal(machine.SoftwareVersion, info[CraftingMachinesInfoType.softwareVersion]);
                Assert.Equal(machine.HardwareVersion, info[CraftingMachinesInfoType.hardwareVersion]);
                Assert.Equal("127.0.0.1", info[CraftingMachinesInfoType.best_ip_address]);
            }
            finally
            {
                // The process-wide port is put back to 8080 even on failure, for the other tests
                // in the collection.
                CutterConnectionFactory.port_number = 8080;
            }
        }

        machines.DeleteMachine(stored);
        // Deleting must remove the machine from the stored list too.
        Assert.Empty(ReadBack().Machines);
    }
}
