using System.Net.Http.Json;
using CraftingDocumentNS;
using Cyvarix.Crafting;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using MauiHost;
using quasaBex.App.Shared.Services;
using quasaBex.Monitor.ViewModels;
using SkiaSharp;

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

    /// <summary>A phone photographs the mat and posts it to this app's client id at the hub: the crafting home, entered from
    /// the hub home's tile, reads it from its message box and opens it on the canvas once, and so again after it was left
    /// for the hub home and entered anew.</summary>
    [Fact]
    public async Task A_mat_photo_posted_to_this_app_opens_once_on_the_canvas_of_the_crafting_home_at_each_visit()
    {
        var app = await TestHost.App;
        await TestHost.Get<IApi>().RegisterAsync("Des", "Ktop", "desk@test.local", "Secret#123", "Secret#123");
        var receiver = (QuasaBexMessageReceiver)TestHost.Get<IQuasaBexMessageReceiver>();
        var desktop = await receiver.GetClientIdAsync();
        // The hub's client that takes captured images.
        await server.Client.PutAsJsonAsync($"/standin/machines/{desktop}", new { name = "Desk", productId = "windows", AcceptedMessages = new[] { new { Id = QuasaBexConstants.RECEIVE_CAPTURED_IMAGE } } });
        // The phone: the app on another device, signed in to the same account.
        var phone = new RecordingHost();
        await phone.Get<IApi>().Login("desk@test.local", "Secret#123");
        var interval = receiver.PollInterval;
        receiver.PollInterval = TimeSpan.FromSeconds(1);
        Preferences.Set("CraftingDefaultDefined", true);
        HeadlessPlatform.AnswerAlert = request => true; // yes, accept the file
        try
        {
            for (var visit = 0; visit < 2; visit++)
            {
                await app.InvokeAsync(() => TestHost.Get<INavigationService>().NavigateAsync("/SewnetHomePage"));
                // The crafting tile, tapped until the hub home takes taps (it does once it has loaded).
                await TestHost.Until(() => app.InvokeAsync(() =>
                {
                    if (app.CurrentPage is not SewnetHomePage home) return app.CurrentPage is CraftingMachineHomePage;
                    var crafting = TestHost.Get<II18n>().GetString2(LanguageKeys.cyvarix_home_crafting_tile);
                    TestHost.Tap(home.FindByName<HorizontalStackLayout>("sewnetSpaces").Children.OfType<Grid>()
                        .Select(g => (View)g.Children[0]).Single(c => ((SewnetSpaceModel)c.BindingContext).Name == crafting));
                    return false;
                }));
                var seen = app.Pages.Count;

                // The phone's capture page, asked for by this app, sends the photo of the mat.
                var capture = phone.Get<CaptureMatViewModel>();
                await ((INavigationParameterReceiver)capture).OnNavigatedTo(new() { [PrepareCaptureViewModel.ForCapturingKey] = CraftingMatItem.keyMat12InchBy12Inch, ["KEY_CAPTURE"] = desktop });
                using var photo = new SKBitmap(900, 900);
                photo.Erase(SKColors.SkyBlue);
                await capture.ProcessCapturedImage(SKImage.FromBitmap(photo).Encode(SKEncodedImageFormat.Jpeg, 90).AsStream());
                capture.ProcessMat.Execute(null);
                await TestHost.Until(() => app.CurrentPage is CraftingMachineCanvasPage);
                await Task.Delay(2000); // time for a second copy to open, if one were delivered
                var canvas = Assert.Single(app.Pages.Skip(seen).Select(p => p.Page).OfType<CraftingMachineCanvasPage>().Distinct());
                var document = ((CraftingMachineCanvasPageViewModel)canvas.BindingContext).CraftingDocument;
                Assert.Equal(CraftingUsage.guide, Assert.Single(document.Elements.OfType<RasterImageElement>()).Usage);
            }
        }
        finally
        {
            receiver.PollInterval = interval;
            HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed;
            await app.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"));
        }
    }
}
