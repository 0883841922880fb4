using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Gets the keys of encrypted designs from the DRM server (ApiConfig.QUASABEX_ENCRYPT_KEY and
/// QUASABEX_DECRYPT_KEYS_BASE + key id) with the session token, and keeps a key it got in secure
/// storage until it expires. A refusal maps to unauthorized (401), notInSubscription (403) or
/// otherServerProblem; no answer to couldntConnect. No key is ever made up here.
/// </summary>
public class QuasaBexCryptKeyService : IMsnCryptKeys
{
    const string EncryptKeyName = "DrmEncryptKey";
    const string DecryptKeyPrefix = "DrmDecryptKey_";

    readonly IApi _api;
    readonly ApiConfig _config;
    readonly ISecureStorage _secureStorage;
    readonly HttpClient _client;

    public QuasaBexCryptKeyService(IApi api, ApiConfig config, ISecureStorage secureStorage)
        : this(api, config, secureStorage, new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
    {
    }

    internal QuasaBexCryptKeyService(IApi api, ApiConfig config, ISecureStorage secureStorage, HttpClient client)
    {
        _api = api;
        _config = config;
        _secureStorage = secureStorage;
        _client = client;
    }

    public Task<CryptKeyResult> GetOrRetrieveEncryptKey(bool shouldStoreKeyIfGot = true)
        => GetOrRetrieve(EncryptKeyName, _config.QUASABEX_ENCRYPT_KEY, shouldStoreKeyIfGot);

    /// <summary>
    /// The key id is escaped so it stays one path segment; a null id becomes an empty segment.
    /// </summary>
    public Task<CryptKeyResult> GetOrRetrieveDecryptKey(string keyId, bool shouldStoreKeyIfGot = true)
        => GetOrRetrieve(DecryptKeyPrefix + keyId, _config.QUASABEX_DECRYPT_KEYS_BASE + Uri.EscapeDataString(keyId ?? ""), shouldStoreKeyIfGot);

    async Task<CryptKeyResult> GetOrRetrieve(string storageKey, string url, bool store)
    {
        // A stored key that has not expired is returned without any request, even with no network.
        var cached = await Read(storageKey);
        if (cached != null)
            return cached;

        HttpResponseMessage response;
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(_api.SessionToken))
                request.Headers.Add("Session-Token", _api.SessionToken);
            response = await _client.SendAsync(request);
        }
        catch (Exception)
        {
            // Any failure to send, a 20-second timeout included, is reported as couldntConnect.
            return CryptKeyResult.FromError(CryptKeyResult.CryptError.couldntConnect);
        }

        if (!response.IsSuccessStatusCode)
            return CryptKeyResult.FromError(response.StatusCode switch
            {
                HttpStatusCode.Unauthorized => CryptKeyResult.CryptError.unauthorized,
                HttpStatusCode.Forbidden => CryptKeyResult.CryptError.notInSubscription,
                _ => CryptKeyResult.CryptError.otherServerProblem,
            });

        var json = await response.Content.ReadAsStringAsync();
        CryptKeyResult key;
        try
        {
            key = JsonConvert.DeserializeObject<CryptKeyResult>(json);
        }
        catch (JsonException)
        {
            key = null;
        }
        // A reply without an id or a password counts as a server problem, so nothing incomplete is
        // ever stored.
        if (key == null || string.IsNullOrEmpty(key.KeyId) || string.IsNullOrEmpty(key.KeyPasswordBase64))
            return CryptKeyResult.FromError(CryptKeyResult.CryptError.otherServerProblem);
        // Drops any Error that came in the JSON, so the key reads as a success.
        key.Error = null;
        key.ResultIsFromCache = false;
        // With store false the key is used once and the next call asks the server again.
        if (store)
            await _secureStorage.SetAsync(storageKey, JsonConvert.SerializeObject(key));
        return key;
    }

    async Task<CryptKeyResult> Read(string storageKey)
    {
        try
        {
            var json = await _secureStorage.GetAsync(storageKey);
            var key = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<CryptKeyResult>(json);
            // A missing or unparseable TimeExpires never expires the key; expiry is compared with
            // local time.
            if (key == null || (DateTime.TryParse(key.TimeExpires, out var expires) && expires <= DateTime.Now))
                return null;
            key.ResultIsFromCache = true;
            return key;
        }
        catch (Exception)
        {
            // Unreadable storage or bad JSON means no cached key, so the server is asked.
            return null;
        }
    }
}
