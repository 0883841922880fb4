using System.Net.Http.Headers;
using System.Text;

namespace quasaBex.App.Shared.Services;

/// <summary>
/// Fabric stash endpoints (live, or QA with the "UseStagingEnvironment" preference) and the
/// authenticated client that calls them. The session token is read from the store the login
/// writes it to before each request.
/// </summary>
public class ApiConfig
{
    private const string LIVE_FABRIC_STASH_BASE_URL = "https://fabricstash-api.designcloud.example/api/v1/";
    private const string QA_FABRIC_STASH_BASE_URL = "https://fabricstash.qa.designcloud.example/api/v1/";

    private readonly IPreferences _preferences;
    private readonly ISecureStorage _secureStorage;
    private readonly IDataStorageService _dataStorageService;
    private readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(60) };

    public ApiConfig(IPreferences preferences, ISecureStorage secureStorage, IDataStorageService dataStorageService)
    {
        _preferences = preferences;
        _secureStorage = secureStorage;
        _dataStorageService = dataStorageService;
    }

    string BASE_URL => Utility.ServerAddress.Apply(_preferences.Get("UseStagingEnvironment", false) ? QA_FABRIC_STASH_BASE_URL : LIVE_FABRIC_STASH_BASE_URL);

    /// <summary>
    /// Placeholders: {0} page index, {1} page size (0 = all), {2} include pattern images.
    /// </summary>
    public string GetFabricsUrl => BASE_URL + "fabrics?pageIndex={0}&pageSize={1}&includeImages={2}";
    public string GetFabricTypesUrl => BASE_URL + "fabric-types";
    public string GetFabricMaterialsUrl => BASE_URL + "fabric-materials";
    public string AddFabricUrl => BASE_URL + "fabrics";
    public string UpdateOrDeleteFabricUrl => BASE_URL + "fabrics/{0}";
    public string RestoreFabricUrl => BASE_URL + "fabrics/{0}/restore";
    public string GetFabricTrashUrl => BASE_URL + "fabrics/trash";

    /// <summary>
    /// The token used by the last request.
    /// </summary>
    public string SessionToken { get; private set; }

    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string payload = null, CancellationToken cancellationToken = default)
    {
        SessionToken = DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Current.Platform == DevicePlatform.iOS
            ? _dataStorageService.GetData("SessionToken")
            : await _secureStorage.GetAsync("SessionToken");

        using var request = new HttpRequestMessage(method, url);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        if (!string.IsNullOrEmpty(SessionToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SessionToken);
            request.Headers.Add("Session-Token", SessionToken);
        }
        if (payload != null)
            request.Content = new StringContent(payload, Encoding.UTF8, "application/json");

        return await _client.SendAsync(request, cancellationToken);
    }
}
