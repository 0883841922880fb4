/*
 * Checks the QR flow from entered text to stitched output through the native QRStitch functions,
 * bound by assigning PSCC entry points as delegates. The first test sends the navigation
 * parameters of QRPageViewModel into the embroidery view model, then encodes the same text again
 * with ZXing to work out the expected size. The other tests check the vCard text, and the native
 * stitcher's preview pixels and bounds directly.
 */
using QRStitchNative;
using quasaBex.EmbSupport.Interfaces;
using quasaBex.QR.Services;
using quasaBex.QR.ViewModels;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace quaviZo.Tests.Plugins;

public class QRTests
{
    /// <summary>
    /// Each call makes a new QRStitch bound to the three native functions; the preview test calls
    /// it twice.
    /// </summary>
    static IQRStitch Stitch() => new QRStitch
    {
        PSCC_MakeQRCodeStitchC = PSCC.MakeQRCodeStitchC,
        PSCC_ConvertVp4BytesToVp3BytesC = PSCC.ConvertVp4BytesToVp3BytesC,
        PSCC_FreeResult = PSCC.FreeResult,
    };

    /// <summary>The QR page hands its text to the embroidery page, which stitches it with a preview.</summary>
    [Theory]
    [InlineData(QRPageViewModel.Text, "BEGIN")]
    [InlineData(QRPageViewModel.VCard, "BEGIN:VCARD")]
    public async Task TextAndVCardBecomeStitchedQRDesign(string option, string expectedStart)
    {
        // The recorder captures the navigation requests so they can be asserted instead of carried
        // out.
        var (nav, calls) = NavigationRecorder.Create();
        var page = new QRPageViewModel(nav) { SelectedItem = option, TextString = "BEGIN quilting", FirstName = "Ada", SecondName = "Lo", PhoneNumber = "123" };
        Assert.NotNull(page.QRBitmapAsImageSource);
        page.ForwardToEmbroideryButton.Execute(null);
        var (method, args) = Assert.Single(calls.Calls);
        Assert.Equal(("NavigateAsync", "QRGenerateEmbroideryPage"), (method, (string)args[0]));
        var parameters = (Dictionary<string, object>)args[1];
        Assert.StartsWith(expectedStart, (string)parameters["QRCode"]);

        var vm = new QRGenerateEmbroideryPageViewModel(nav, Stitch(), null) { SizeStepperValue = 20 };
        await vm.OnNavigatedTo(parameters);

        Assert.False(vm.IsRunning);
        Assert.NotNull(vm.StitchoutImage);
        Assert.NotEmpty(Convert.FromBase64String(vm.Vp4BytesInBase64));
        Assert.NotEmpty(Convert.FromBase64String(vm.Vp3BytesInBase64));
        // The modules handed to the stitcher are the QR code of the text: 2 mm blocks.
        var modules = new QRCodeWriter().encode((string)parameters["QRCode"], BarcodeFormat.QR_CODE, 0, 0,
            new Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 }, { EncodeHintType.CHARACTER_SET, "UTF-8" } });
        // With margin 0, ZXing's matrix width is the module count per side, and each module is 2
        // mm: 25 modules, for example, give "50 mm".
        Assert.Equal($"{modules.Width * 2} mm", vm.Dimension);
    }

    /// <summary>A contact given with only a last name keeps it in the card's name lines.</summary>
    [Fact]
    public void VCardOfALastNameAloneNamesIt()
    {
        var page = new QRPageViewModel(NavigationRecorder.Create().Service) { SelectedItem = QRPageViewModel.VCard, SecondName = "Lovelace" };
        // vCard lines end in CRLF, and the N field puts the last name first, followed by the empty
        // name parts.
        Assert.Contains("\r\nN:Lovelace;;;;\r\nFN:Lovelace\r\n", page.QRText);
    }

    [Fact]
    public void StitchPreviewShowsDarkModulesAndBoundsAreCentred()
    {
        // 2x1 modules, left dark: only the left half of the preview carries thread.
        var r = Stitch().MakeQRCodeStitchAndPreview(2, 1, new[] { '0', '1', '\0' }, true, 0, 0, 30, true, 0);
        // A grid of 2 by 1 modules gives a preview twice as wide as it is high.
        Assert.Equal(2 * r.hImagePreview, r.wImagePreview);
        var w = (int)r.wImagePreview;
        // The first pixel is opaque black in ABGR, from the dark left module, and the last pixel
        // of the top row is 0, meaning no thread.
        Assert.Equal(0xFF000000u, r.imagePixelsABGR[0]);
        Assert.Equal(0u, r.imagePixelsABGR[w - 1]);
        var res = Stitch().MakeQRCodeStitchC(2, 1, new[] { '0', '1', '\0' }, false, 0, 0, 30, true, 0);
        // The bounds are centred on the origin: 60 wide and 30 high for two modules by one.
        Assert.Equal((-30, -15, 30, 15), (res.embroideryLeft, res.embroideryTop, res.embroideryRight, res.embroideryBottom));
        // The native result is freed explicitly once its fields have been read.
        res.freeResult();
    }
}
