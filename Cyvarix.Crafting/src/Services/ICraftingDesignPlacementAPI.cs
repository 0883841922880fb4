/*
 * Initializes a design placement client and sends image capture requests from one client id to
 * another. It also uploads a captured mat image string between those clients.
 */
using SkiaSharp;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface ICraftingDesignPlacementAPI
{
    public Task InitializeAsync();
    Task<CraftingMessageResponse> SendImageCaptureRequestAsync(string targetClientId, string senderClientId);
    
    Task<CraftingMessageResponse> UploadCapturedImage(string targetClientId, string senderClientId, string matImage);
}
