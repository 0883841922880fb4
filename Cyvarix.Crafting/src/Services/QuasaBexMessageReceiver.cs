using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Hands the hub messages addressed to this app (its client id is kept as
/// "QuasaBexMessageReceiverUuid") to the observers hooked for their kind. While an observer is
/// hooked the hub's message box is read every PollInterval.
/// </summary>
public class QuasaBexMessageReceiver : IQuasaBexMessageReceiver
{
    const string UuidKey = "QuasaBexMessageReceiverUuid";

    /// <summary>
    /// Fn gets Receiver as its sender.
    /// </summary>
    record Observer(object Receiver, QuasaBexDataType[] Types, Func<(object sender, string type, (string, string)[] data), Task> Fn);

    readonly ISecureStorage _secureStorage;
    readonly IApi _api;
    readonly ApiConfig _config;
    readonly DataStorageService _dataStorageService;
    readonly List<Observer> _observers = new();
    readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(20) };
    CancellationTokenSource _polling;

    public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(10);

    public QuasaBexMessageReceiver(ISecureStorage secureStorage, IApi api, ApiConfig config, DataStorageService dataStorageService)
    {
        _secureStorage = secureStorage;
        _api = api;
        _config = config;
        _dataStorageService = dataStorageService;
    }

    /// <summary>
    /// The returned Observer is the token UnhookObserver needs; the first hook starts polling.
    /// </summary>
    public object HookObserver(object receiver, QuasaBexDataType[] types, string name, Func<(object sender, string type, (string, string)[] data), Task> recvDataFn)
    {
        var observer = new Observer(receiver, types, recvDataFn);
        lock (_observers)
        {
            _observers.Add(observer);
            if (_polling == null)
            {
                // The loop gets its own token, so it still stops after UnhookObserver sets
                // _polling to null.
                var polling = _polling = new CancellationTokenSource();
                _ = Task.Run(() => PollAsync(polling.Token));
            }
        }
        return observer;
    }

    public void UnhookObserver(object token, string name)
    {
        lock (_observers)
        {
            // Matches by reference; an unknown token removes nothing.
            _observers.RemoveAll(o => o == token);
            if (_observers.Count == 0)
            {
                // With no observers left polling stops; a later hook starts a new loop.
                _polling?.Cancel();
                _polling = null;
            }
        }
    }

    /// <summary>
    /// Gives one message to every observer of its kind.
    /// </summary>
    public async Task DeliverAsync(string messageId, (string key, string value)[] parameters)
    {
        var kinds = KindsOf(messageId, parameters);
        Observer[] observers;
        // The list is copied under the lock, so observers run outside it and may hook or unhook
        // while a message is delivered.
        lock (_observers)
            observers = _observers.Where(o => o.Types.Any(kinds.Contains)).ToArray();
        // Observers run one after another; if one throws, the rest miss this message and, when
        // polling, the rest of that read is skipped.
        foreach (var o in observers)
            await o.Fn((o.Receiver, messageId, parameters.Select(p => (p.key, p.value)).ToArray()));
    }

    static HashSet<QuasaBexDataType> KindsOf(string messageId, (string key, string value)[] parameters)
    {
        // Null parameters give no keys, so a LOAD_EMBEDDED_DESIGN without ccm or eccm reaches no
        // one.
        var keys = parameters?.Select(p => p.key).ToHashSet() ?? new HashSet<string>();
        var kinds = new HashSet<QuasaBexDataType>();
        if (messageId == QuasaBexConstants.LOAD_EMBEDDED_DESIGN)
        {
            if (keys.Contains(QuasaBexConstants.KEY_CCM)) kinds.Add(QuasaBexDataType.ccm);
            if (keys.Contains(QuasaBexConstants.KEY_ECCM)) kinds.Add(QuasaBexDataType.eccm);
        }
        else if (messageId == QuasaBexConstants.LIBRARY_FONT_PURCHASED)
            kinds.Add(QuasaBexDataType.library_font_purchased);
        else if (messageId == QuasaBexConstants.REQUEST_IMAGE_CAPTURE)
            kinds.Add(QuasaBexDataType.crafting_design_placement_image_capture_request);
        else if (messageId == QuasaBexConstants.RECEIVE_CAPTURED_IMAGE)
        {
            // A captured image goes to both base64 and ccm observers.
            kinds.Add(QuasaBexDataType.base64);
            kinds.Add(QuasaBexDataType.ccm);
        }
        // An unknown message id yields no kinds and is delivered to nobody.
        return kinds;
    }

    /// <summary>
    /// This app's client id at the hub, made on first use.
    /// </summary>
    public async Task<string> GetClientIdAsync()
    {
        bool apple = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS);
        // On iOS and Mac Catalyst the id is kept in DataStorageService, elsewhere in secure
        // storage.
        var uuid = apple ? _dataStorageService.GetData(UuidKey) : await _secureStorage.GetAsync(UuidKey);
        if (string.IsNullOrEmpty(uuid))
        {
            // Stored once, the same id is reused on every later run.
            uuid = Guid.NewGuid().ToString();
            if (apple) _dataStorageService.SetData(UuidKey, uuid);
            else await _secureStorage.SetAsync(UuidKey, uuid);
        }
        return uuid;
    }

    async Task PollAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, _config.QUASABEX_CLIENT_MESSAGE + await GetClientIdAsync());
                if (!string.IsNullOrEmpty(_api.SessionToken))
                    request.Headers.Add("Session-Token", _api.SessionToken);
                // Cancelling aborts a request in flight.
                var response = await _client.SendAsync(request, token);
                if (response.IsSuccessStatusCode)
                {
                    var messages = JsonConvert.DeserializeObject<List<MachineMessage>>(await response.Content.ReadAsStringAsync());
                    foreach (var m in messages ?? new())
                        await DeliverAsync(m.Id, (m.Parameters ?? Array.Empty<MachineMessageParameter>()).Select(p => (p.Key, p.Value)).ToArray());
                }
            }
            catch (Exception)
            {
                // No hub, no messages: tried again after the interval.
            }
            // The delay also ends on cancel, and the while test then leaves the loop.
            try { await Task.Delay(PollInterval, token); }
            catch (OperationCanceledException) { }
        }
    }
}
