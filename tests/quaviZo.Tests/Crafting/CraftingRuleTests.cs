/*
 * Checks crafting service rules on objects built by hand with small fakes. Refusing answers every
 * HTTP request with one fixed status and counts the requests. Prefs keeps preferences in a
 * dictionary for a single test. The tests cover how key-server refusals map to errors and whether
 * they are cached, the secretbox round trip, merging a machine found again by its MAC address, and
 * leaving an unreadable custom-settings file untouched.
 */
using System.Net;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Storage;

namespace quaviZo.Tests.Crafting;

public class CraftingRuleTests
{
    /// <summary>
    /// Requests tells the test whether a key came from a cache or from a new server call.
    /// </summary>
    class Refusing(HttpStatusCode status) : HttpMessageHandler
    {
        public int Requests;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests++;
            return Task.FromResult(new HttpResponseMessage(status));
        }
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, CryptKeyResult.CryptError.unauthorized)]
    [InlineData(HttpStatusCode.Forbidden, CryptKeyResult.CryptError.notInSubscription)]
    [InlineData(HttpStatusCode.InternalServerError, CryptKeyResult.CryptError.otherServerProblem)]
    public async Task The_DRM_key_server_refuses_and_no_key_is_made_or_kept(HttpStatusCode status, CryptKeyResult.CryptError error)
    {
        await TestHost.App;
        var server = new Refusing(status);
        // The app's API, config and secure storage are used, but the HttpClient runs over
        // Refusing, so every key fetch reaches the refusing handler.
        var keys = new QuasaBexCryptKeyService(TestHost.Get<IApi>(), TestHost.Get<ApiConfig>(), TestHost.Get<ISecureStorage>(), new HttpClient(server));

        Assert.Equal(error, (await keys.GetOrRetrieveEncryptKey()).Error);
        Assert.Equal(error, (await keys.GetOrRetrieveDecryptKey("k1")).Error);
        Assert.Equal(error, (await keys.GetOrRetrieveDecryptKey("k1")).Error); // asked again: nothing was cached
        // One encrypt call and two decrypt calls make three requests. A cached failure would have
        // given two.
        Assert.Equal(3, server.Requests);
        // When the key service fails, the helper's encryption key comes back as a pair of empty
        // strings.
        Assert.Equal((string.Empty, string.Empty), new CraftingEncryptionHelper(new LibSodiumService(), keys).GetEncryptionKey());
    }

    [Fact]
    public void Secretbox_opens_what_it_sealed_and_rejects_a_forged_box_or_wrong_key()
    {
        var sodium = new LibSodiumService();
        Assert.True(((ILibSodium)sodium).IsImplemented);
        var helper = new CraftingEncryptionHelper(sodium, null);
        // The key is 32 random bytes encoded as base64, the form that CreateSecretBox and
        // OpenSecretBox take.
        var key = Convert.ToBase64String(((ILibSodium)sodium).GetRandomBytes(32));
        var (box, nonce) = helper.CreateSecretBox("crafting"u8.ToArray(), key);

        Assert.Equal("crafting"u8.ToArray(), helper.OpenSecretBox(box, nonce, key));
        var forged = Convert.FromBase64String(box);
        // Flipping the lowest bit of the box's last byte is enough for the opening check to fail.
        forged[^1] ^= 1;
        Assert.Null(helper.OpenSecretBox(Convert.ToBase64String(forged), nonce, key));
        Assert.Null(helper.OpenSecretBox(box, nonce, Convert.ToBase64String(new byte[32])));
        // Decrypt with a null nonce returns null instead of throwing.
        Assert.Null(helper.Decrypt(box, null, key));
    }

    [Theory]
    [InlineData(null, "Studio")]          // a rediscovered machine without a name keeps the known one
    [InlineData("Garage", "Garage")]      // a new name wins
    public void A_machine_found_again_by_its_MAC_is_merged_not_repeated(string newName, string expectedName)
    {
        // The service gets a fresh Prefs, so no machines stored by other tests are seen.
        var machines = (ICraftingMachinesService)new CraftingMachinesService(new Prefs(), null);
        machines.AddOrMergeMachine(new CraftingMachinesItem { MachineName = "Studio", MacAddress = "aa", LastKnownIPAddress = "127.0.0.1", MachineSize = CraftingMachineSize._12inch });
        machines.AddOrMergeMachine(new CraftingMachinesItem { MachineName = "Other", MacAddress = "bb" });

        var merged = machines.AddOrMergeMachine(new CraftingMachinesItem { MachineName = newName, MacAddress = "aa" });

        // The MAC "aa" matches the first entry, so the count stays at 2. The IP address and
        // machine size are kept from the earlier entry, and the first machine added stays the only
        // default.
        Assert.Equal(2, machines.Machines.Count());
        Assert.Equal((expectedName, "127.0.0.1", CraftingMachineSize._12inch, true), (merged.MachineName, merged.LastKnownIPAddress, merged.MachineSize, merged.IsDefault));
        Assert.Single(machines.Machines, m => m.IsDefault);
    }

    [Fact]
    public async Task Deleting_a_custom_setting_keeps_a_settings_file_that_cannot_be_read()
    {
        await TestHost.App;
        var file = Path.Combine(FileSystem.AppDataDirectory, "CustomSettings.json");
        var before = File.Exists(file) ? File.ReadAllText(file) : null;
        try
        {
            // The JSON is cut off and cannot be parsed; the delete must leave these exact bytes on
            // disk.
            File.WriteAllText(file, "[{\"Key\":\"my vinyl\"");
            await TestHost.Get<ICraftingMaterialsService>().DeleteCustomSetting(new() { Key = "My Vinyl", FamilyKey = "custom-settings" });
            Assert.Equal("[{\"Key\":\"my vinyl\"", File.ReadAllText(file));
        }
        finally
        {
            // The settings file that was there before the test is written back, or deleted if
            // there was none.
            if (before is null) File.Delete(file); else File.WriteAllText(file, before);
        }
    }

    /// <summary>Preferences of one test.</summary>
    class Prefs : IPreferences
    {
        /// <summary>
        /// sharedName is ignored, so every shared name reads and writes the same dictionary.
        /// </summary>
        readonly Dictionary<string, object> _values = new();
        public bool ContainsKey(string key, string sharedName = null) => _values.ContainsKey(key);
        public void Remove(string key, string sharedName = null) => _values.Remove(key);
        public void Clear(string sharedName = null) => _values.Clear();
        public void Set<T>(string key, T value, string sharedName = null) => _values[key] = value;
        /// <summary>
        /// The stored object is cast to T. Reading a key back with a type other than the one it was
        /// set with throws InvalidCastException.
        /// </summary>
        public T Get<T>(string key, T defaultValue, string sharedName = null) => _values.TryGetValue(key, out var v) ? (T)v : defaultValue;
    }
}
