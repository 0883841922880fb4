using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public enum QuasaBexDataType
{
    ccm,
    eccm,
    library_font_purchased,
    crafting_design_placement_image_capture_request,
    base64
}
public interface IQuasaBexMessageReceiver
{
    /// <summary>
    /// The returned object is the token that UnhookObserver takes to remove this observer.
    /// </summary>
    public object HookObserver(object receiver, QuasaBexDataType[] types, string name,
        Func<(object sender, string type, (string, string)[] data), Task> recvDataFn);

    public void UnhookObserver(object token, string name);
}
