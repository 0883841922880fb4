using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Capture-mat messages between two apps through the hub's message box (ApiConfig
/// QUASABEX_CLIENT_MESSAGE + target client id): the request to photograph the mat, and the photo.
/// A message the hub did not take gives null.
/// </summary>
public class CraftingDesignPlacementAPI : ICraftingDesignPlacementAPI
{
    readonly IApi _api;
    readonly ApiConfig _config;
    /// <summary>
    /// One client per instance with a 30 s limit. A timeout throws and so gives null.
    /// </summary>
    readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(30) };

    public CraftingDesignPlacementAPI(IApi api, ApiConfig config)
    {
        _api = api;
        _config = config;
    }

    public Task InitializeAsync() => _api.InitializeAsync();

    /// <summary>
    /// The request carries the sender's own id as its parameter value.
    /// </summary>
    public Task<CraftingMessageResponse> SendImageCaptureRequestAsync(string targetClientId, string senderClientId)
        => SendAsync(targetClientId, senderClientId, QuasaBexConstants.REQUEST_IMAGE_CAPTURE, QuasaBexConstants.KEY_CAPTURE, senderClientId);

    public Task<CraftingMessageResponse> UploadCapturedImage(string targetClientId, string senderClientId, string matImage)
        => SendAsync(targetClientId, senderClientId, QuasaBexConstants.RECEIVE_CAPTURED_IMAGE, QuasaBexConstants.KEY_CAPTURE_BASE64, matImage);

    async Task<CraftingMessageResponse> SendAsync(string targetClientId, string senderClientId, string messageId, string key, string value)
    {
        try
        {
            var message = new MachineMessage
            {
                Id = messageId,
                SenderId = senderClientId,
                SenderName = DeviceInfo.Name,
                Parameters = new[] { new MachineMessageParameter { Key = key, Value = value } },
            };
            // The target id is appended to the configured prefix with no separator added.
            var request = new HttpRequestMessage(HttpMethod.Post, _config.QUASABEX_CLIENT_MESSAGE + targetClientId)
            {
                Content = new StringContent(JsonConvert.SerializeObject(message), Encoding.UTF8, "application/json"),
            };
            // The header is sent only when a session token exists.
            if (!string.IsNullOrEmpty(_api.SessionToken))
                request.Headers.Add("Session-Token", _api.SessionToken);
            var response = await _client.SendAsync(request);
            // The response body is not read. Any success status gives an empty response, and any
            // other status gives null.
            return response.IsSuccessStatusCode ? new CraftingMessageResponse() : null;
        }
        catch (Exception)
        {
            // Serialization, network and timeout failures all give null.
            return null;
        }
    }
}
