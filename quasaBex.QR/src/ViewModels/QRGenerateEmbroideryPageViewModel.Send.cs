using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using quasaBex.EmbSupport.Interfaces;

namespace quasaBex.QR.ViewModels;

public partial class QRGenerateEmbroideryPageViewModel
{
    private readonly IApi _api;

    /// <summary>
    /// Chains to the three-argument constructor, then keeps the API client used for sending.
    /// </summary>
    public QRGenerateEmbroideryPageViewModel(INavigationService navigation, IQRStitch qrStitch, IVaultAPIService vault, IApi api)
        : this(navigation, qrStitch, vault)
    {
        _api = api;
    }

    partial void SendDesign(object machine)
    {
        // The argument must be a MachineDescription or the cast throws. The send is started and
        // not awaited.
        var md = (MachineDescription)machine;
        _ = _api.SendMachineMessageAsync("load-embedded-design", md.clientId, md,
            new MachineMessageParameter { Key = "vp3-data-in-base64", Value = Vp3BytesInBase64 });
    }
}
