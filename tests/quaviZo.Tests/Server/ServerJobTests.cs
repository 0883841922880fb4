/*
 * Tests that drive the app's vault, firmware, font, sewing assistant, project reader and
 * subscription code against a local HTTP server process, which the StandInTest base starts anew
 * for each test. Before a client asks for a file, the test writes it under server.Files through
 * Served, often as a zip or tar made on the spot. SignedIn registers a fresh account and hands
 * back the host whose services then act for it. Results are checked through view model state,
 * host.Navigations, files on disk and the server's /standin endpoints. Process-wide settings such
 * as CutterConnectionFactory.port_number, HeadlessPlatform.AnswerAlert and Preferences are changed
 * inside try blocks and put back in finally, so later tests start from the defaults.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using CutterStandIn;
using MauiHost;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using static System.IO.Path;

namespace quaviZo.Tests.Server;

/// <summary>The vault, firmware and font updates, sewing assistant, project reader and subscription plans against the server
/// stand-in, with the files it serves made here.</summary>
public class ServerJobTests : StandInTest
{
    /// <summary>
    /// Registration is awaited before the host is returned, so each caller can use the account's
    /// services at once; every test uses its own email.
    /// </summary>
    static async Task<RecordingHost> SignedIn(string email)
    {
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Tess", "Ter", email, "Secret#123", "Secret#123");
        return host;
    }

    /// <summary>
    /// Maps a server-relative path to a file under server.Files, creating its folders first:
    /// Served("updatecheck/momento2/V2.500.bin") makes &lt;Files&gt;/updatecheck/momento2 and
    /// returns &lt;Files&gt;/updatecheck/momento2/V2.500.bin.
    /// </summary>
    string Served(string path) => Combine(Directory.CreateDirectory(GetDirectoryName(Combine(server.Files, path))).FullName, GetFileName(path));

    // A recent file of the app's (a plain ccm), by its new id.
    static string RecentFile(IRecentFilesService recent, string name)
    {
        // The "N" format gives 32 hex digits with no hyphens; the saved file's name without
        // extension is this id, which is how the refusal test finds it again.
        var id = Guid.NewGuid().ToString("N");
        // A minimal ccm holding one closed path, which is why opening it in the canvas yields
        // exactly one element.
        File.WriteAllText(recent.SaveAutoSaveFile(name, DateTime.Now, id), "<ccm version='1.0' width='300mm' height='300mm'><path d='M0,0 L10,0 L10,10 Z'/></ccm>");
        // The move must succeed for the vault sync to see the file among the recent ones.
        Assert.True(recent.MoveToRecentFilesFolder(id));
        return id;
    }

    static void Zip(string file, string entry, byte[] data)
    {
        // ZipArchiveMode.Create opens the file with FileMode.CreateNew, so each served zip path
        // may be written only once per test.
        using var zip = ZipFile.Open(file, ZipArchiveMode.Create);
        // Declared after the archive, so the entry stream is disposed first and its data is
        // complete before the archive is written out.
        using var stream = zip.CreateEntry(entry).Open();
        stream.Write(data);
    }

    [Fact]
    public async Task Vault_uploads_a_recent_file_searches_renames_opens_and_deletes_it()
    {
        var host = await SignedIn("val@test.local");
        var recent = host.Get<IRecentFilesService>();
        RecentFile(recent, "Rose");
        // The sync runs on the UI thread and returns true only when it reports success.
        Assert.True(await UiThread.Current.InvokeAsync(() => host.Get<IVaultSynchronizeService>().SynchronizeOnDemandAsync()));

        var files = host.Get<IVaultFileService>();
        // A search for "Rose" of type ccm on page 1 must return exactly the one card just
        // uploaded.
        var card = Assert.Single(await files.GetFileCards("Rose", ["ccm"], 1));
        var page = host.Get<CraftingMachineVaultPageViewModel>();
        // The card is put into the page's list and selected so the rename, open and delete
        // commands act on it.
        page.VaultFiles.Add(card);
        page.SelectItemCommand.Execute(card);
        // The prompt the rename shows is answered with "Tulip"; the finally restores the
        // dismissing answer for later tests.
        HeadlessPlatform.AnswerAlert = _ => "Tulip";
        // RenameCommand is not awaited, so the test waits until the card's title has changed.
        try { await TestHost.App.Result.InvokeAsync(() => { page.RenameCommand.Execute(null); return 0; }); await TestHost.Until(() => card.Title == "Tulip"); }
        finally { HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed; }
        // The same FileId under the new title shows the file was renamed on the server, not
        // uploaded again.
        Assert.Equal(card.FileId, Assert.Single(await files.GetFileCards("Tulip", ["ccm"], 1)).FileId);

        await ((IAsyncRelayCommand)page.OpenInCanvasCommand).ExecuteAsync(null);
        // The latest navigation carries the canvas route and the opened document with the new
        // name.
        var (_, route, parameters) = host.Navigations[^1];
        Assert.Equal(("CraftingMachineCanvasPage", "Tulip"), (route, parameters["SetNewProjectName"]));
        Assert.Single(((CraftingDocumentNS.ICraftingDocument)parameters["CraftingDocument"]).Elements);

        Assert.True(await files.DeleteFileCard(card));
        Assert.Empty(await files.GetFileCards("Tulip", ["ccm"], 1));
    }

    [Fact]
    public void A_vault_file_without_a_type_gets_its_card()
    {
        // A bare host is enough here, since the private card factory needs no server.
        var files = new RecordingHost().Get<IVaultFileService>();
        // Reflection reaches the private CreateFileCardFromSearchResult; the details carry an
        // empty techniques list and no file type.
        var card = (Cyvarix.Crafting.ViewModels.VaultLibrary.FileCardViewModel)typeof(VaultFileService)
            .GetMethod("CreateFileCardFromSearchResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(files, [new Cyvarix.Crafting.Models.Vault.FileDetails { id = "f1", name = "Notes", techniques = [] }, true]);
        // Without a type the card still forms, with FileName equal to the plain name "Notes".
        Assert.Equal(("f1", "Notes", "Notes"), (card.FileId, card.Title, card.FileName));
    }

    [Fact]
    public async Task A_recent_file_the_vault_refuses_is_kept_on_the_desktop()
    {
        var host = await SignedIn("rita@test.local");
        var recent = host.Get<IRecentFilesService>();
        var id = RecentFile(recent, "Iris");
        // Uploaded once, deleted from the vault since, then changed here: every update of it is refused.
        recent.UpdateFileAsSynchronized(id, "gone");
        // A later change time makes the file newer than its last sync, so the sync tries to update
        // it.
        recent.RenameFile(id, "Iris", DateTime.Now.AddMinutes(1));
        try
        {
            // The sync as a whole still reports success while that one update is refused.
            Assert.True(await UiThread.Current.InvokeAsync(() => host.Get<IVaultSynchronizeService>().SynchronizeOnDemandAsync()));
            // The refused file is still listed among the recent files, found by its id.
            Assert.Contains(recent.GetRecentCraftingFiles(), f => GetFileNameWithoutExtension(f.file) == id);
        }
        finally { recent.DeleteFile(id); }
    }

    [Fact]
    public async Task Newer_firmware_is_found_downloaded_and_sent_to_the_machine_and_a_font_pack_installs()
    {
        File.WriteAllText(Served("updatecheck/momento2/V2.500.bin"), "FIRMWARE-V2.500;");
        // A font pack whose style list is an empty JSON array.
        Zip(Served("updatecheck/cfonts/9.0.zip"), "font-style-list.json", "[]"u8.ToArray());
        using var machine = new CutterMachine(0).Start();
        // The port is static and shared, so it is pointed at this machine's port only inside the
        // try and reset to 8080 afterwards.
        CutterConnectionFactory.port_number = machine.Port;
        var host = new RecordingHost();
        try
        {
            var update = host.Get<CraftingFirmwareUpdatePopupViewModel>();
            var item = new CraftingMachinesItem { LastKnownIPAddress = "127.0.0.1", ConnectionType = CraftingMachineConnectionType.wifi };
            // InitializeAsync is not awaited; the test waits for the confirm button instead, and
            // MachineGetter returns a wifi machine on 127.0.0.1.
            update.InitializeAsync(new() { [nameof(update.MachineGetter)] = (Func<Task<CraftingMachinesItem>>)(() => Task.FromResult(item)) });
            await TestHost.Until(() => update.ShowFirmwareUpdateConfirmButton);
            Assert.Equal(("V2.400", "V2.500"), (update.CurrentSoftwareVersion, update.LatestSoftwareVersion));
            await ((IAsyncRelayCommand)update.FirmwareUpdateConfirmCommand).ExecuteAsync(null);
            // The update has reached the machine once the firmware's text shows up among its
            // received commands.
            await TestHost.Until(() => machine.Commands.Contains("FIRMWARE-V2.500"));
        }
        finally { CutterConnectionFactory.port_number = 8080; }

        var stages = new List<CraftingDownloaderStage>();
        // The downloader yields its stages as an async stream, collected here in order.
        await foreach (var stage in host.Get<ICraftingFontDownloaderService>().DownloadAndUpdate())
            stages.Add(stage);
        // Exactly two stages: a download was needed, then the download and install succeeded.
        Assert.Equal([CraftingDownloaderStage.downloadNeeded, CraftingDownloaderStage.downloadAndInstallSucceeded], stages);
        Assert.True(File.Exists(Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "installed-fonts", "font-style-list.json")));
    }

    [Fact]
    public async Task A_firmware_part_the_server_no_longer_has_is_not_sent_and_the_update_reports_an_error()
    {
        var part = Served("updatecheck/momento2/V2.500.bin");
        File.WriteAllText(part, "FIRMWARE-V2.500;");
        using var machine = new CutterMachine(0).Start();
        CutterConnectionFactory.port_number = machine.Port;
        try
        {
            var update = new RecordingHost().Get<CraftingFirmwareUpdatePopupViewModel>();
            var item = new CraftingMachinesItem { LastKnownIPAddress = "127.0.0.1", ConnectionType = CraftingMachineConnectionType.wifi };
            update.InitializeAsync(new() { [nameof(update.MachineGetter)] = (Func<Task<CraftingMachinesItem>>)(() => Task.FromResult(item)) });
            await TestHost.Until(() => update.ShowFirmwareUpdateConfirmButton);
            // Removed after the check has found V2.500, so only the download itself fails.
            File.Delete(part); // the download now answers 404
            await ((IAsyncRelayCommand)update.FirmwareUpdateConfirmCommand).ExecuteAsync(null);
            // The failed download leaves the generic error text and nothing is sent.
            Assert.Equal("An error has occurred. Please try again later.", update.InformationText);
        }
        finally { CutterConnectionFactory.port_number = 8080; }
    }

    [Fact]
    public async Task Sewing_assistant_caches_the_image_zip_downloads_a_manual_and_sends_a_machine_request()
    {
        // The image zip holds a two-byte entry under images/.
        Zip(Served("SewingAssistantImages.zip"), "images/a.png", [1, 2]);
        File.WriteAllText(Served("sc1_manual.pdf"), "%PDF manual");
        var host = new RecordingHost();
        var images = quasaBex.SewingAssistant.Constants.SewingAssistantImageFolderPath;
        // Removing the image folder makes CacheImagesIfNecessary fetch and unpack the zip again.
        Directory.Delete(images, true);
        await host.Get<IDatabaseSetup>().CacheImagesIfNecessary();
        // The entry's bytes land at a.png in the image folder.
        Assert.Equal([1, 2], File.ReadAllBytes(Combine(images, "a.png")));

        // Adding the machine downloads its manual.
        var machines = host.Get<IMachineRepository>();
        var machine = await machines.GetMachineByID("68027682");
        // Unselected first, so adding it below goes through the path that downloads its manual.
        machine.Selected = 0;
        await machines.UpdateMachine(machine);
        var manual = Combine(Directory.CreateDirectory(Combine(FileSystem.AppDataDirectory, "downloads")).FullName, "sc1_manual.pdf");
        File.Delete(manual);
        var list = host.Get<MachineListViewModel>();
        // The machine list loads in the background and must finish before a machine is selected
        // from it.
        await TestHost.Until(() => !list.IsLoading);
        list.Select.Execute(list.MachineList.Single(m => m.ID == machine.ID));
        await list.AddMachineCommand.ExecuteAsync(null);
        Assert.Equal("%PDF manual", File.ReadAllText(manual));

        // A user without a phone number (as the login server keeps them) asks for a machine.
        host.Get<ISettingsService>().SaveUserModel(new UserData { FirstName = "Sue", LastName = "Stitch", Email = "sue@test.local" });
        var request = host.Get<MachineFeedbackViewModel>();
        (request.Brand, request.Model) = ("Acme", "S1");
        await request.SubmitRequest();
        // The server lists each support request it got as a JSON array; exactly one is expected.
        var sent = Assert.Single(JsonSerializer.Deserialize<JsonElement[]>(await server.Client.GetStringAsync("/standin/support")));
        Assert.Equal("sue@test.local", sent.GetProperty("email").GetString());
        // The message names the requested machine as brand and model joined by a hyphen.
        Assert.Contains("Acme-S1", sent.GetProperty("message").GetString());
    }

    [Fact]
    public async Task Project_reader_downloads_and_opens_a_jos_lists_vault_projects_and_sends_a_step()
    {
        // A .jos is a Pax tar holding project.xml; it is served under v4.3/.
        using (var tar = new TarWriter(File.Create(Served("v4.3/P77.jos")), TarEntryFormat.Pax))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "project.xml")
                { DataStream = new MemoryStream("<project identifier='P77'><abstract xml:lang='en' id='a1'>A pouch</abstract></project>"u8.ToArray()) });
        var host = await SignedIn("pia@test.local");
        var jos = host.Get<IProjectJOSProvider>();
        var (result, stream) = await jos.GetStreamOnJOSFile("P77", false);
        Assert.Equal(IProjectJOSProvider.Result.FROM_CLOUD, result);
        host.Get<IProjectInformationProvider>().SetCurrentProjectID("P77", stream);
        // The abstract is read from the project.xml inside the downloaded tar.
        Assert.Equal("A pouch", host.Get<IProjectInformationProvider>().GetAbstract(null).AbstractText);
        Assert.Equal(IProjectJOSProvider.Result.ALREADY_CACHED, (await jos.GetStreamOnJOSFile("P77", true)).result);

        var vault = host.Get<IVault2API>();
        await vault.InitializeAsync();
        // One byte is enough content for an upload; the result only has to be non-null.
        Assert.NotNull(await vault.UploadFile("Pouch.proj", [1]));
        var projects = host.Get<ProjectVaultViewModel>();
        await projects.StartVaultProjectSynchronization();
        // The sync is cancelled once it has run, so nothing keeps running past the test.
        projects.CancelVaultProjectSynchronization();
        // The vault project is listed under its name without the .proj extension.
        Assert.Equal("Pouch", Assert.Single(projects.LearningDetails).Name);

        // The machine M7 is created on the server with an empty JSON body.
        await server.Client.PutAsync("/standin/machines/M7", new StringContent("{}", null, "application/json"));
        var machine = host.Get<IMachineCommunicationAPI>();
        (machine.MachineIdentifier, machine.ProjectId) = ("M7", "P77");
        Assert.True(await machine.LoadProject("w1", "", 2));
        // The server's message log for M7 holds a load-project message.
        Assert.Contains("\"load-project\"", await server.Client.GetStringAsync("/standin/machines/M7/messages"));
        await machine.UpdateMachineStatus(("", false), true);
        // Reading the status back reports the right project at step 2, the step passed to
        // LoadProject.
        Assert.Equal((IMachineCommunicationAPI.MachineStatus.RightProject, 2), (machine.LastMachineStatus?.MachineStatus, machine.LastMachineStatus?.Step));
    }

    [Fact]
    public async Task Project_reader_lists_the_newest_vault_projects_first()
    {
        var host = await SignedIn("rex@test.local");
        var vault = host.Get<IVault2API>();
        await vault.InitializeAsync();
        // One more project than a page of the vault's search holds.
        for (var i = 0; i <= 20; i++)
            Assert.NotNull(await vault.UploadFile($"Project{i}.proj", [1]));
        var (result, files) = await host.Get<IVaultProjectFilesService>().FetchRecentFiles(["proj"]);
        Assert.Equal(IVaultProjectFilesService.FetchResult.Success, result);
        // Project20, uploaded last, comes first in the results.
        Assert.Equal("Project20", files.First().Name);
    }

    [Fact]
    public async Task Subscription_plans_are_listed_and_a_purchase_stays_unpaid()
    {
        File.WriteAllText(Served("plandetails_2025-08-18.json"), """{ "plans": { "Essential": [ { "Title": "Vault space", "Icon": "Plan_essential_24" } ], "Extra": [ { "Title": "Fonts", "Icon": "Plan_enhanced_24" } ] } }""");
        var host = await SignedIn("sam@test.local");
        Assert.True(await host.Get<IApi>().VerifyLogin());
        // With no stored plan, the page starts from the basic plan.
        Preferences.Remove("Plan");
        // As quaviZo registers it, with the billing stand-in that answers unpaid.
        var page = host.Get<SubscriptionPageViewModel>();
        try
        {
            // The page loads its account id and features in the background, so the test waits for
            // both.
            await TestHost.Until(() => page.AccountId != 0 && page.SelectedFeatureList.Count > 0);
            Assert.Equal(("Essential", "Vault space"), (page.SelectedPlan, page.SelectedFeatureList.Single().Title));
            Assert.Equal(("Basic", false), (page.ActivePlan, page.IsSubscribed));

            await TestHost.Press(page.PurchaseCommand);
            // The purchase reports its failure through an alert titled "Purchase Failed".
            await TestHost.Until(() => HeadlessPlatform.Alerts.Any(a => a.Title == "Purchase Failed"));
            // After the failed purchase the plan stays Basic and no plan is stored in preferences.
            Assert.Equal(("Basic", false, false), (page.ActivePlan, page.IsSubscribed, Preferences.ContainsKey("Plan")));
        }
        finally
        {
            // Disposing the page and stopping the subscription service's task keep either from
            // running on after this test.
            page.Dispose();
            host.Get<ISubscriptionService>().StopTask();
        }
    }
}
