using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using OpenCvSharp;
using quasaBex.DesignPlacement.Services;
using quaviZo.Tests.Server;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Point = OpenCvSharp.Point;

namespace quaviZo.Tests.Plugins;

public class DesignPlacementTests
{
    /// <summary>The page's own start is over: the hoop found in the photo, the saved hoop restored or cleared.</summary>
    internal static bool Started(DesignPlacementPage page) =>
        (bool)typeof(DesignPlacementPage).GetField("_initializeAsyncIsFinished", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

    /// <summary>
    /// A photo of a tilted, rounded hoop frame on a cloth-grey ground gives its four corners in
    /// image pixels, clockwise from top-left. OpenCV's native part exists for x64 only: elsewhere
    /// the test returns without checking.
    /// </summary>
    [Fact]
    public async Task HoopPhotoGivesItsCorners()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        var corners = new[] { new Point(120, 90), new Point(520, 130), new Point(500, 420), new Point(90, 390) };
        var path = Path.Combine(Path.GetTempPath(), $"hoop-{Guid.NewGuid():N}.jpg");
        using (var photo = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170)))
        {
            Cv2.Polylines(photo, new[] { corners }, true, new Scalar(30, 30, 30), 14, LineTypes.AntiAlias);
            Cv2.Circle(photo, new Point(300, 250), 40, new Scalar(60, 90, 200), -1); // fabric print inside
            Cv2.ImWrite(path, photo);
        }
        try
        {
            var found = await new HoopFinder().FindHoopAsync(path);
            Assert.Equal(4, found.Length);
            for (int i = 0; i < 4; i++)
                Assert.True(Math.Abs(found[i].X - corners[i].X) < 15 && Math.Abs(found[i].Y - corners[i].Y) < 15, $"corner {i}: {found[i]}");

            // No hoop in a plain picture.
            using (var plain = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170))) Cv2.ImWrite(path, plain);
            Assert.Empty(await new HoopFinder().FindHoopAsync(path));
        }
        finally { File.Delete(path); }
    }

    /// <summary>
    /// The placement page finds the hoop in the photo, and with a hoop chosen its "next" straightens the hoop's inside
    /// into a picture of the hoop's size (2 px per mm) that goes to the final preview: the red left half of the hooped
    /// cloth lands on the left, the blue right half on the right, and the frame at the edges.
    /// </summary>
    [Fact]
    public async Task DesignIsPlacedInTheHoopOfThePhoto()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        var path = Path.Combine(Path.GetTempPath(), $"hoop-{Guid.NewGuid():N}.jpg");
        using (var photo = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170)))
        {
            Cv2.FillPoly(photo, new[] { new[] { new Point(120, 90), new Point(320, 110), new Point(295, 405), new Point(90, 390) } }, new Scalar(0, 0, 230));
            Cv2.FillPoly(photo, new[] { new[] { new Point(320, 110), new Point(520, 130), new Point(500, 420), new Point(295, 405) } }, new Scalar(230, 0, 0));
            Cv2.Polylines(photo, new[] { new[] { new Point(120, 90), new Point(520, 130), new Point(500, 420), new Point(90, 390) } }, true, new Scalar(30, 30, 30), 14, LineTypes.AntiAlias);
            Cv2.ImWrite(path, photo);
        }
        var host = new RecordingHost { Parameters = new() { ["ImagePath"] = path, [nameof(MachineDescription)] = new MachineDescription { productId = "m1" } } };
        var app = await TestHost.App;
        var savedHoop = Preferences.Get("SelectedHoop", (string)null);
        await app.InvokeAsync(async () =>
        {
            var vm = ActivatorUtilities.CreateInstance<DesignPlacementPageViewModel>(host.Services, new HoopFinder(), ActivatorUtilities.CreateInstance<HoopService>(host.Services));
            var page = new DesignPlacementPage(vm);
            await TestHost.Until(() => Started(page));
            Assert.Equal(4, vm.Corners?.Length);
            var canvas = page.FindByName<SKCanvasView>("canvasView");
            canvas.WidthRequest = 640;
            canvas.HeightRequest = 480;
            canvas.InvalidateSurface();
            await vm.OnNavigatedTo(new() { ["SelectedHoop"] = new Hoop { Identifier = "h1", Width = 100, Height = 100 } });
            ((IButtonController)page.FindByName<ImageButton>("next")).SendClicked();
        });
        var preview = Assert.Single(host.Navigations, n => n.Page == "DesignPlacementFinalPreviewPage").Parameters;
        using var placed = SKBitmap.Decode((string)preview["PreviewImagePath"]);
        Assert.Equal((200, 200), (placed.Width, placed.Height));
        SKColor frame = placed.GetPixel(2, 100), left = placed.GetPixel(50, 100), right = placed.GetPixel(150, 100);
        Assert.True(frame.Red < 90 && frame.Blue < 90, frame.ToString()); // the hoop's own edge, not a crop inside it
        Assert.True(left.Red > 180 && left.Blue < 80, left.ToString());
        Assert.True(right.Blue > 180 && right.Red < 80, right.ToString());
        Preferences.Set("SelectedHoop", savedHoop);
        File.Delete(path);
    }

    /// <summary>
    /// A corner dragged into the photo's top-left edge stays put when a later press misses every corner, and can be
    /// grabbed and moved again.
    /// </summary>
    [Fact]
    public async Task A_corner_dragged_into_the_top_left_edge_stays_put_and_can_be_moved_again()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        var path = Path.Combine(Path.GetTempPath(), $"hoop-{Guid.NewGuid():N}.jpg");
        using (var plain = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170))) Cv2.ImWrite(path, plain); // no hoop found
        var host = new RecordingHost { Parameters = new() { ["ImagePath"] = path, [nameof(MachineDescription)] = new MachineDescription { productId = "m1" } } };
        var app = await TestHost.App;
        var corner = await app.InvokeAsync(async () =>
        {
            var vm = ActivatorUtilities.CreateInstance<DesignPlacementPageViewModel>(host.Services, new HoopFinder(), ActivatorUtilities.CreateInstance<HoopService>(host.Services));
            var page = new DesignPlacementPage(vm);
            await TestHost.Until(() => Started(page));
            ((IView)page).Arrange(new Microsoft.Maui.Graphics.Rect(0, 0, 640, 480));
            var canvas = page.FindByName<SKCanvasView>("canvasView");
            (canvas.WidthRequest, canvas.HeightRequest) = (640, 480);
            canvas.InvalidateSurface(); // the corners start a quarter in: top-left at (160, 120)
            void Touch(SKTouchAction action, float x, float y) => ((ISKCanvasViewController)canvas).OnTouch(new SKTouchEventArgs(1, action, new SKPoint(x, y), true));
            Touch(SKTouchAction.Pressed, 160, 120); Touch(SKTouchAction.Moved, -40, -40); Touch(SKTouchAction.Released, -40, -40);
            Touch(SKTouchAction.Pressed, 320, 240); Touch(SKTouchAction.Moved, 330, 250); Touch(SKTouchAction.Released, 330, 250);
            var points = (IList<SKPoint>)typeof(DesignPlacementPage).GetField("_points", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            Assert.Equal(SKPoint.Empty, points[0]);
            Touch(SKTouchAction.Pressed, 5, 5); Touch(SKTouchAction.Moved, 60, 45); Touch(SKTouchAction.Released, 60, 45);
            return points[0];
        }).Unwrap();
        Assert.Equal(new SKPoint(55, 40), corner);
        File.Delete(path);
    }
}

/// <summary>
/// Design placement against the server stand-in: its machine is listed, the help page has its five animations, the
/// remote config offers that machine's two hoops, and the picture placed in the photo's hoop is sent to the machine.
/// </summary>
public class DesignPlacementServerTests(StandIn server) : IClassFixture<StandIn>
{
    [Fact]
    public async Task The_listed_machine_is_offered_its_hoops_and_sent_the_placed_design()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        await server.Client.PutAsJsonAsync("/standin/machines/E1", new { name = "Sewing room", productId = "68026787", AcceptedMessages = new[] { new { Id = "load-embedded-hoop-background" } } });
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Dee", "Placer", "dee@test.local", "Secret#123", "Secret#123");
        var list = host.Get<DesignPlacementMachineListPageViewModel>();
        await list.OnNavigatedTo(new());
        await list.OnNavigatedFrom(quasaBex.App.Shared.Services.NavigationType.Pop);
        var machine = Assert.Single(list.Machines);
        await list.DesignPlacementHelpPageCommand.ExecuteAsync(null);
        Assert.Equal(5, host.Get<DesignPlacementHelpPageViewModel>().Intro.Count(i => i.Animation != null));

        var path = Path.Combine(Path.GetTempPath(), $"hoop-{Guid.NewGuid():N}.jpg");
        using (var photo = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170)))
        {
            Cv2.Polylines(photo, new[] { new[] { new Point(120, 90), new Point(520, 130), new Point(500, 420), new Point(90, 390) } }, true, new Scalar(30, 30, 30), 14, LineTypes.AntiAlias);
            Cv2.ImWrite(path, photo);
        }
        host.Parameters = new() { ["ImagePath"] = path, [nameof(MachineDescription)] = machine };
        var vm = host.Get<DesignPlacementPageViewModel>();
        var app = await TestHost.App;
        var savedHoop = Preferences.Get("SelectedHoop", (string)null);
        var page = await app.InvokeAsync(() => new DesignPlacementPage(vm));
        await TestHost.Until(() => app.InvokeAsync(() => DesignPlacementTests.Started(page)));
        Assert.Equal(4, vm.Corners?.Length);
        await vm.SelectHoopPopupPageCommand.ExecuteAsync(null);
        host.Parameters = new(host.Navigations[^1].Parameters);
        var picker = host.Get<SelectHoopPopupPageViewModel>();
        await picker.InitializeAsync();
        Assert.Equal(["240 x 150 mm", "100 x 100 mm"], picker.Hoops.Select(h => h.Size));
        picker.Selected.Execute(picker.Hoops.First());
        await app.InvokeAsync(() => vm.OnNavigatedTo(new(host.Navigations[^1].Parameters)));
        await app.InvokeAsync(() =>
        {
            var canvas = page.FindByName<SKCanvasView>("canvasView");
            (canvas.WidthRequest, canvas.HeightRequest) = (640, 480);
            canvas.InvalidateSurface();
            ((IButtonController)page.FindByName<ImageButton>("next")).SendClicked();
            return 0;
        });

        host.Parameters = new(Assert.Single(host.Navigations, n => n.Page == "DesignPlacementFinalPreviewPage").Parameters);
        var preview = host.Get<DesignPlacementFinalPreviewPageViewModel>();
        await preview.InitializeAsync();
        await preview.SendImage.ExecuteAsync(null);
        var sent = await server.Client.GetStringAsync("/standin/machines/E1/messages");
        Assert.Contains("load-embedded-hoop-background", sent);
        Assert.Contains("240x150", sent);
        Preferences.Set("SelectedHoop", savedHoop);
        File.Delete(path);
    }
}
