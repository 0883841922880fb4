/*
 * Wraps the app's HTTP calls to the backend: sign-in, registration, session renewal, user and
 * machine queries, machine messages, push-token registration and file uploads. Two HttpClient
 * instances share one handler, so they share its cookies, and they differ in how they send the
 * session token. _client carries it as a Bearer Authorization header. _newClient carries it as a
 * Session-Token header. The SessionToken setter keeps both clients' headers in step. The token and
 * its expiry are kept in secure storage, or in DataStorageService on iOS and MacCatalyst. Call
 * InitializeAsync first to restore a saved token before making authenticated calls.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Cyvarix.Crafting.Models;

using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using CrashDiagnostics = Microsoft.AppCenter.Crashes;
using HttpMethod = System.Net.Http.HttpMethod;
using HttpRequestMessage = System.Net.Http.HttpRequestMessage;
using HttpRequestException = System.Net.Http.HttpRequestException;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
using JsonException = Newtonsoft.Json.JsonException;
using Newtonsoft.Json;
using HttpClientHandler = System.Net.Http.HttpClientHandler;
using HttpClient = System.Net.Http.HttpClient;
using FormUrlEncodedContent = System.Net.Http.FormUrlEncodedContent;
using StringContent = System.Net.Http.StringContent;
using System.Net.Http.Json;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Services
{
    /// <summary>
    /// Holds the login state, the session token and the cached push-registration values as instance
    /// state, so one instance should serve the whole session.
    /// </summary>
    public class API : IApi
    {
        /// <summary>
        /// Sends with the Bearer Authorization header: login, registration, current user, token
        /// renewal, update check and user deletion.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Sends with the Session-Token header: file area, machines, machine messages and push
        /// registration.
        /// </summary>
        private readonly HttpClient _newClient;
        private readonly ISecureStorage _secureStorage;
        private readonly DataStorageService _dataStorageService;
        private readonly ApiConfig _config;
        private readonly IOfflineService _offlineService;
        /// <summary>
        /// The device id, platform and push token from the last RegisterNotificationToken call are
        /// cached here. This lets a later login or Logout reuse them without the caller passing
        /// them again.
        /// </summary>
        private string _deviceid;
        /// <summary>
        /// Set by RegisterNotificationToken and cleared by UnregisterNotificationToken.
        /// ProceedWithPendingTokenRegistration reads it to skip sending again.
        /// </summary>
        private bool _notificationTokenRegistered;
        private string _platform;
        private string _sessionToken;
        /// <summary>
        /// Storage key for the expiry, saved as Unix seconds in string form and read back by
        /// CheckIfSessionTokenIsOld.
        /// </summary>
        private const string SessionTokenExpiresTimestamp = "SessionTokenExpiresTimestamp";
        private string _token;
        /// <summary>
        /// Counts request failures. GetMachineStatus and SetNotificationToken increment it, and
        /// nothing here resets it.
        /// </summary>
        public int failedRequests;
        /// <summary>
        /// Set to true by Login and VerifyLogin, and set to false by Logout and DeleteUserAsync.
        /// RegisterNotificationToken sends to the server only while it is true.
        /// </summary>
        public bool LoggedIn;
        /// <summary>
        /// Expected shape of the JSON error body from a failed registration. RegisterAsync turns it
        /// into an ApiErrorsException.
        /// </summary>
        private class ResponseErrors
        {
            public ICollection<string> Errors { get; set; }
        }

        public API(
            ISecureStorage secureStorage,
            ApiConfig config,
            IOfflineService offlineService,
            DataStorageService dataStorageService
        )
        {
            _secureStorage = secureStorage;
            _config = config;
            _dataStorageService = dataStorageService;
            // Redirects are returned as is rather than followed. Cookies go into the handler's
            // container, which both clients below share.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true };
            _client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            _newClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            _offlineService = offlineService;
        }


        public string SessionToken
        {
            get => _sessionToken;
            // Setting the token rebuilds the default headers of both clients. A null or empty
            // value leaves both clients with no default headers at all.
            private set
            {
                _sessionToken = value;

                // Clear removes every default header, not only the auth ones, so nothing else
                // should be added to DefaultRequestHeaders.
                _client.DefaultRequestHeaders.Clear();
                _newClient.DefaultRequestHeaders.Clear();

                if (!string.IsNullOrEmpty(_sessionToken))
                {
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionToken);
                    _newClient.DefaultRequestHeaders.Add("Session-Token", _sessionToken);
                }
            }
        }

        /// <summary>
        /// Reads the stored expiry and decides what to do. Offline, it logs out only if the token
        /// has already expired. Online, it renews the token if it expires within ten days. Example:
        /// with now = T and expiry = T + 5 days, T + 5 days &lt; T + 10 days, so RenewToken runs.
        /// With expiry = T + 15 days nothing happens. With no stored expiry nothing happens either.
        /// </summary>
        public async Task CheckIfSessionTokenIsOld()
        {
            string sessionTokenExpiresTimestampDate;

            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                sessionTokenExpiresTimestampDate = _dataStorageService.GetData(SessionTokenExpiresTimestamp);
            }
            else
            {
                sessionTokenExpiresTimestampDate = await _secureStorage.GetAsync(SessionTokenExpiresTimestamp);
            }

            if (!string.IsNullOrEmpty(sessionTokenExpiresTimestampDate))
            {
                var now = DateTimeOffset.Now.ToUnixTimeSeconds();
                // long.Parse throws on a non-numeric stored value, and that exception reaches the
                // caller.
                var expiresTimestamp = long.Parse(sessionTokenExpiresTimestampDate);
                var tenDaysSeconds = 10L * 24 * 60 * 60;

                // The offline branch returns early, so a token that is close to expiry but not yet
                // expired is kept until the device is online again.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    if (expiresTimestamp < now)
                    {
                        await Logout();
                    }

                    return;
                }

                if (expiresTimestamp < now + tenDaysSeconds)
                {
                    await RenewToken();
                }
            }
        }

        /// <summary>
        /// Refreshes the token first so the DELETE is sent with a current token. It returns true
        /// only on a success status. Any failure status or exception is written to the console and
        /// returns false.
        /// </summary>
        public async Task<bool> DeleteUserAsync()
        {
            await CheckIfSessionTokenIsOld();

            string requestUrl = quasaBex.App.Shared.Utility.ServerAddress.Apply("https://api.service.example/api/v2/users");
            using var request = new HttpRequestMessage(HttpMethod.Delete, requestUrl);

            if (!string.IsNullOrEmpty(SessionToken))
            {
                // The per-request header is set alongside the same Bearer default that the
                // SessionToken setter already put on _client.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SessionToken);
            }

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // Clears secure storage and resets the token field directly, bypassing the
                    // setter. So only the two auth headers are removed, not all default headers.
                    // Values kept in DataStorageService are not touched here.
                    await _secureStorage.RemoveAllSafe();
                    // Clear the token and the authentication headers after user deletion
                    _sessionToken = null;
                    _client.DefaultRequestHeaders.Remove("Authorization");
                    _newClient.DefaultRequestHeaders.Remove("Session-Token");
                    LoggedIn = false;
                    return true;
                }
                else
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to delete user. Status code: {response.StatusCode}. Response: {responseContent}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when the upload succeeds with 200. Any other status returns the body parsed
        /// as AddFileResult, which may itself be null for an empty body.
        /// </summary>
        public async Task<AddFileResult?> FileAreaAddFile(string base64Data, int fileSize, string filename, string? folderName = null)
        {
            // Builds nested dictionaries that serialize to {sequence-number, file:{name, size,
            // file-content:{encoding, value}, parent-folder:{id}}}. The size is sent as a string.
            var json = new Dictionary<string, object>();
            var file = new Dictionary<string, object>();
            var file_content = new Dictionary<string, object>();
            var parent_folder = new Dictionary<string, object>();

            // With no folder name, the parent-folder id stays an empty string. If the folder
            // lookup fails, EnsureFolderExists returns null and that null is sent as the id.
            string folderId = "";
            if (folderName is not null) {
                folderId = await EnsureFolderExists(folderName);
            }
            
            json["sequence-number"] = "1";
            json["file"] = file;
            file["name"] = filename;
            file["size"] = $"{fileSize}";
            file["file-content"] = file_content;
            file_content["encoding"] = "base64";
            file_content["value"] = base64Data;
            file["parent-folder"] = parent_folder;
            parent_folder["id"] = folderId;

            string data = JsonConvert.SerializeObject(json);

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(_config.FILEAREA_ADD_FILE_URL),
                Content = new StringContent(data,
                                            Encoding.UTF8,
                                            "application/json")
            };

            request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
            // LogIt is called on every response before its status is checked.
            var response = (await _newClient.SendAsync(request)).LogIt();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return null;
            }

            // On a non-200 response, the body is logged and the reason phrase is reported to crash
            // diagnostics. The body is then parsed and returned to the caller as the error result.
            var messageContent = await response.Content.ReadAsStringAsync();
            Console.WriteLine(messageContent);
            CrashDiagnostics.Crashes.TrackError(new Exception(response.ReasonPhrase));
            
            return JsonConvert.DeserializeObject<AddFileResult>(messageContent);
        }

        /// <summary>
        /// Looks up a folder id by name from the file-area metadata and creates the folder if no
        /// match is found. It returns null if the metadata request itself does not return 200.
        /// CreateFolder throws if creation fails, and that exception propagates through here and
        /// FileAreaAddFile.
        /// </summary>
        private async Task<string> EnsureFolderExists(string folderName)
        {
            var data = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["sequence-number"] = 521372136
            });
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(_config.FILEAREA_GET_METADATA_URL),
                Content = new StringContent(data,
                                            Encoding.UTF8,
                                            "application/json")
            };

            request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
            var response = (await _newClient.SendAsync(request)).LogIt();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                FileAreaMessage fileArea = JsonConvert.DeserializeObject<FileAreaMessage>(await response.Content.ReadAsStringAsync());
                // A missing or empty folder list falls through to CreateFolder instead of failing.
                if (fileArea.FileArea?.Content?.Folders?.Folder?.Any() == true)
                {
                    var folderNameLower = folderName.ToLower();
                    // The names are compared with a case-insensitive current-culture comparison,
                    // so "Vault" matches a folder named "vault". The first match wins if several
                    // names are equal ignoring case.
                    var vaultFolderId = fileArea.FileArea.Content.Folders.Folder.FirstOrDefault(f => f.Name.Equals(folderNameLower, StringComparison.CurrentCultureIgnoreCase))?.Id;
                    if (vaultFolderId is not null)
                    {
                        return vaultFolderId;
                    }
                }
                return await CreateFolder(folderName);
            }

            CrashDiagnostics.Crashes.TrackError(new Exception(response.ReasonPhrase));
            return null;
        }

        /// <summary>
        /// Posts {folder:{name}, sequence-number} and returns the new folder's id. It throws both
        /// on a non-200 status and on a 200 whose body has no folder. Only the non-200 case is also
        /// reported to crash diagnostics.
        /// </summary>
        private async Task<string> CreateFolder(string folderName)
        {
            var createDataPayload = new Dictionary<string, object>();
            var folder = new Dictionary<string, object>();

            createDataPayload["folder"] = folder;
            folder["name"] = folderName;
            createDataPayload["sequence-number"] = "1234";

            string data = JsonConvert.SerializeObject(createDataPayload);

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(_config.FILEAREA_CREATE_FOLDER_URL),
                Content = new StringContent(data,
                    Encoding.UTF8,
                    "application/json")
            };

            request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
            var createResponse = (await _newClient.SendAsync(request)).LogIt();

            if (createResponse.StatusCode == HttpStatusCode.OK)
            {
                var createResponsePayload = JsonConvert.DeserializeObject<CreateFolderResponse>(await createResponse.Content.ReadAsStringAsync());
                if (createResponsePayload.Folder is not null)
                {
                    return createResponsePayload.Folder.Id;
                }
            }
            else
            {
                CrashDiagnostics.Crashes.TrackError(new Exception(createResponse.ReasonPhrase));
            }
            Console.WriteLine("Something went wrong in creating vault folder");
            throw new Exception("Something went wrong in creating vault folder " + folderName);
        }

        /// <summary>
        /// Shared by concurrent callers while one fetch is running. A caller that arrives mid-fetch
        /// awaits this source instead of starting a second request.
        /// </summary>
        private TaskCompletionSource<List<MachineDescription>> _getMachines;

        /// <summary>
        /// Returns null when offline or on any failure, after logging and tracking the error. Every
        /// path sets the result before finally clears the field, so callers already waiting are
        /// released and the next call starts a fresh fetch.
        /// </summary>
        public async Task<List<MachineDescription>> GetMachinesAsync()
        {
            if (_getMachines is not null)
            {
                return await _getMachines.Task;
            }

            _getMachines = new TaskCompletionSource<List<MachineDescription>>();
            try
            {
                // Only make network requests when we have a connection
                if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                {
                    _getMachines.SetResult(null);
                    return null;
                }

                var machineResponse = await _newClient.GetAsync(_config.AVAILABLE_MACHINE_URLS_NEW_API);

                if (machineResponse.StatusCode == HttpStatusCode.OK)
                {
                    var deserializedResult = JsonConvert.DeserializeObject<List<MachineDescription>>(await machineResponse.Content.ReadAsStringAsync());
                    _getMachines.SetResult(deserializedResult);
                    return deserializedResult;
                }

                // A non-200 status is turned into an exception so that it goes through the same
                // logging and null result as network errors.
                var status = machineResponse.StatusCode;
                var messageContent = await machineResponse.Content.ReadAsStringAsync();
                var message = $"{status}: {messageContent}";
                throw new HttpRequestException(message);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
                CrashDiagnostics.Crashes.TrackError(exc);

                _getMachines.SetResult(null);

                return null;
            }
            finally
            {
                _getMachines = null;
            }
        }

        /// <summary>
        /// The status code is not checked. Any body is deserialized as MachineStatus, which may
        /// give null or partly filled data. Exceptions are logged, counted in failedRequests and
        /// rethrown.
        /// </summary>
        public async Task<MachineStatus> GetMachineStatus(MachineDescription machine)
        {
            try
            {
                // The client id is appended directly to the configured base string, so that string
                // must end where the id belongs.
                var statusRequestMessage = new HttpRequestMessage(HttpMethod.Get, _config.MACHINE_STATUS_URLS + machine.clientId);
                var statusResponse = (await _newClient.SendAsync(statusRequestMessage)).LogIt();

                var deserializedResult = JsonConvert.DeserializeObject<MachineStatus>(
                    await statusResponse.Content.ReadAsStringAsync());

                return deserializedResult;
            }
            catch (Exception exc2)
            {
                Console.WriteLine("GetMachineStatus failed");
                Console.WriteLine(exc2.ToString());
                failedRequests++;
                throw;
            }
        }

        /// <summary>
        /// Returns null when offline or on any error, including a non-200 status, which is turned
        /// into an exception so it gets logged and tracked. So callers can't tell "not logged in"
        /// apart from "network failure".
        /// </summary>
        public async Task<User> GetUserAsync()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return null;
                }

                var requestMessage = new HttpRequestMessage(HttpMethod.Get, _config.CURRENT_USER_URL);
                var response = (await _client.SendAsync(requestMessage)).LogIt();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
                }

                var status = response.StatusCode;
                var messageContent = await response.Content.ReadAsStringAsync();
                var message = $"{status}: {messageContent}";
                throw new HttpRequestException(message);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
                CrashDiagnostics.Crashes.TrackError(exc);

                Console.WriteLine($"Could not get user: {exc.Message}");

                return null;
            }
        }

        /// <summary>
        /// Stores the token and its absolute expiry, then applies it to the clients through the
        /// setter. Example: "3600" received at Unix time T is stored as T + 3600. int.Parse throws
        /// on a non-numeric value before anything is stored.
        /// </summary>
        public async Task gotNewSessionToken(string sessionToken, string expires_after_in_seconds)
        {
            var sessionTokenExpiresTimestamp = int.Parse(expires_after_in_seconds) + DateTimeOffset.Now.ToUnixTimeSeconds();


            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                _dataStorageService.SetData("SessionToken", sessionToken);
                _dataStorageService.SetData(SessionTokenExpiresTimestamp, sessionTokenExpiresTimestamp.ToString());
            }
            else
            {
                await _secureStorage.SetAsync("SessionToken", sessionToken);
                await _secureStorage.SetAsync(SessionTokenExpiresTimestamp, sessionTokenExpiresTimestamp.ToString());
            }

            // The setter runs last, so the headers change only after the token has been saved.
            SessionToken = sessionToken;
        }

        /// <summary>
        /// Restores a saved token at startup. With nothing saved, the clients are left with no auth
        /// headers and the current token stays as it is.
        /// </summary>
        public async Task InitializeAsync()
        {
            string sessionToken;

            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                //For some reason are the secure storage sometimes null on iOS
                sessionToken = _dataStorageService.GetData("SessionToken");
            }
            else
            {
                sessionToken = await _secureStorage.GetAsync("SessionToken");
            }

            if (!string.IsNullOrEmpty(sessionToken))
                SessionToken = sessionToken;
        }
        
        /// <summary>
        /// Adds a version query parameter to the configured URL and keeps any query already there.
        /// For example, ?a=1 becomes ?a=1&amp;version=x. A non-200 status gives an empty response
        /// carrying only that status. An HttpRequestException is reported as RequestTimeout. Other
        /// exceptions, including a timeout cancellation, propagate.
        /// </summary>
        public async Task<UpdateCheckResponse> CheckUwpAppUpdate(string currentVersion)
        {
            var uriString = _config.CHECK_APP_VERSION_URL;
            
            UriBuilder builder = new UriBuilder(uriString);
            var query = System.Web.HttpUtility.ParseQueryString(builder.Query);
            query["version"] = currentVersion;
            builder.Query = query.ToString();
            uriString = builder.ToString();
            
            var appRequestMessage = new HttpRequestMessage(HttpMethod.Get, uriString);
            var response = new UpdateCheckResponse();
            try
            {
                var rawLoginResponse = (await _client.SendAsync(appRequestMessage)).LogIt();
                if (rawLoginResponse.StatusCode == HttpStatusCode.OK)
                {
                    response = JsonConvert.DeserializeObject<UpdateCheckResponse>(
                        await rawLoginResponse.Content.ReadAsStringAsync());
                }
                response.StatusCode = rawLoginResponse.StatusCode;
            }
            catch (HttpRequestException _)
            {
                return new UpdateCheckResponse { StatusCode = HttpStatusCode.RequestTimeout };
            }

            return response;
        }

        /// <summary>
        /// Static, so the alert is shown at most once per process. The flag is set before the
        /// dialog is awaited, so a second call made while the dialog is still open returns at once.
        /// </summary>
        private static bool _hasShownWarningFlag = false;
        static async Task ShowHackedVersionWarningOnce()
        {
            if (_hasShownWarningFlag)
                return;

            _hasShownWarningFlag = true;

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var dialogService = Application.Current.Handler.MauiContext.Services.GetService<IPageDialogService>();
                await dialogService.DisplayAlertAsync(
                    "Special version!",
                    "Do not release! Special Login override",
                    "OK");
            });
        }

        /// <summary>
        /// Sends the credentials as a form-encoded post. A 200 stores the new token and marks the
        /// user as logged in. Any other status returns false and leaves the state unchanged.
        /// Network and parse exceptions propagate.
        /// </summary>
        public async Task<bool> Login(string name, string password)
        {
            var dict = new Dictionary<string, string>
            {
                { "Email",  name},
                { "Password",  password }
            };


            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, _config.LOGIN_URL)
            {
                Content = new FormUrlEncodedContent(dict)
            };

            var rawLoginResponse = (await _client.SendAsync(httpRequestMessage)).LogIt();
            
            if (rawLoginResponse.StatusCode == HttpStatusCode.OK)
            {
                var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(
                    await rawLoginResponse.Content.ReadAsStringAsync());
                var sessionToken = loginResponse.session_token;
                await gotNewSessionToken(sessionToken, loginResponse.expires_after_in_seconds);
                // LoggedIn must be true before the pending registration below runs, because
                // RegisterNotificationToken sends only while logged in.
                LoggedIn = true;
                await ProceedWithPendingTokenRegistration();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Tries to unregister the push token only when online. Any failure is tracked but does not
        /// stop the logout. The finally block always clears secure storage, the token field and
        /// both auth headers, and resets LoggedIn.
        /// </summary>
        public async Task Logout()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await UnregisterNotificationToken(_deviceid, _platform, _token);
                }
            }
            catch (Exception exc)
            {
                CrashDiagnostics.Crashes.TrackError(exc);
            }
            finally
            {
                await _secureStorage.RemoveAllSafe();
                // Clear the token and the authentication headers after logout
                _sessionToken = null;
                _client.DefaultRequestHeaders.Remove("Authorization");
                _newClient.DefaultRequestHeaders.Remove("Session-Token");
                LoggedIn = false;
            }
        }

        /// <summary>
        /// Sends the cached push token once a device id is known and no registration has been
        /// recorded yet.
        /// </summary>
        public async Task ProceedWithPendingTokenRegistration()
        {
            if (_notificationTokenRegistered == false && _deviceid != null)
            {
                await RegisterNotificationToken(_deviceid, _platform, _token);
            }
        }

        /// <summary>
        /// Posts the registration form, then logs in with the same email and password. Every
        /// failure surfaces as ApiErrorsException: either the server's own error list or the
        /// generic IAM_unable_to_signup_now_v2 key.
        /// </summary>
        public async Task RegisterAsync(
            string firstName,
            string lastName,
            string email,
            string password,
            string confirmPassword)
        {
            HttpResponseMessage response;
            var content = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    { "FirstName", firstName },
                    { "LastName", lastName },
                    { "Email", email },
                    { "Password", password },
                    { "ConfirmPassword", confirmPassword },
                });

            try
            {
                response = (await _client.PostAsync(_config.REGISTER_URL, content)).LogIt();
                if (response == null)
                    ThrowGeneric();
            }
            catch
            {
                ThrowGeneric();
                // ThrowGeneric always throws, but the compiler cannot tell that. This return, and
                // the null-forgiving operator below, keep response definitely assigned.
                return;
            }

            if (!response!.IsSuccessStatusCode)
            {
                try
                {
                    var deserializedResponse = JsonConvert.DeserializeObject<ResponseErrors>(
                        await response.Content.ReadAsStringAsync());
                    throw new ApiErrorsException(deserializedResponse.Errors);
                }
                catch (ApiErrorsException)
                {
                    throw;
                }
                catch (JsonException)
                {
                    ThrowGeneric();
                }
                catch
                {
                    ThrowGeneric();
                }
            }

            await Login(email, password);
        }
        internal static void ThrowGeneric()
            => throw new ApiErrorsException(new[] { "IAM_unable_to_signup_now_v2" });

        /// <summary>
        /// Always caches the values so a later login can send them. Only when already logged in is
        /// the registration sent right away and the flag set.
        /// </summary>
        public async Task RegisterNotificationToken(string deviceid, string platform, string token)
        {
            _deviceid = deviceid;
            _platform = platform;
            _token = token;
            if (LoggedIn)
            {
                await SetNotificationToken(deviceid, platform, token, true);
                _notificationTokenRegistered = true;
            }
        }

        /// <summary>
        /// Uses the current Bearer token to get a new token and expiry. Any non-200 status logs the
        /// user out. Network exceptions propagate to the caller, such as CheckIfSessionTokenIsOld.
        /// </summary>
        public async Task RenewToken()
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, _config.RENEW_TOKEN_URL);
            var rawLoginResponse = (await _client.SendAsync(requestMessage)).LogIt();
            if (rawLoginResponse.StatusCode == HttpStatusCode.OK)
            {
                var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(
                    await rawLoginResponse.Content.ReadAsStringAsync());
                var sessionToken = loginResponse.session_token;
                await gotNewSessionToken(sessionToken, loginResponse.expires_after_in_seconds);
            }
            else
            {
                await Logout();
            }
        }

        /// <summary>
        /// Unlike ProceedWithPendingTokenRegistration, this does not check
        /// _notificationTokenRegistered, so it sends again even if already registered.
        /// </summary>
        public async Task proceedWithPendingTokenRegistration()
        {
            if (_deviceid != null)
            {
                await RegisterNotificationToken(_deviceid, _platform, _token);
            }
        }

        /// <summary>
        /// Posts a JSON MachineMessage with this device's name as sender name to the message URL,
        /// with the machine's client id appended. Any non-success status throws an exception
        /// carrying the reason phrase.
        /// </summary>
        public async Task SendMachineMessageAsync(string id, string deviceId, MachineDescription machine,
            params MachineMessageParameter[] parameters)
        {
            var messageDto = new MachineMessage
            {
                Id = id,
                SenderId = deviceId,
                SenderName = DeviceInfo.Name,
                Parameters = parameters
            };

            var payload = JsonConvert.SerializeObject(messageDto);

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(_config.QUASABEX_CLIENT_MESSAGE + machine.clientId),
                Content = new StringContent(payload,
                    Encoding.UTF8,
                    "application/json")
            };

            request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
            var response = (await _newClient.SendAsync(request)).LogIt();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.ReasonPhrase);
            }
        }

        void LogAsCurlIfDebug(string context, HttpClient client, HttpRequestMessage req, string contentJson)
        {
        }

        /// <summary>
        /// Only 204 No Content counts as success. Any other status, and any exception, is logged
        /// and counted in failedRequests rather than thrown. So callers proceed as if the call had
        /// completed.
        /// </summary>
        public async Task SetNotificationToken(string deviceid, string platform, string token, bool set)
        {
            try
            {
                // Registration also sends the UI language as a two-letter code, such as "en".
                // Unregistration sends only the device id, platform and push id.
                object payload = set
                    ? new RegisterPushId()
                    {
                        deviceid = deviceid, platform = platform, pushid = token,
                        language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                    }
                    : new UnRegisterPushId() { deviceid = deviceid, platform = platform, pushid = token };
                string requestContentJson = JsonConvert.SerializeObject(payload);
                var dataRequestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(set ? _config.REGISTER_PUSH_URL : _config.UNREGISTER_PUSH_URL),
                    Content = new StringContent(requestContentJson, Encoding.UTF8, "application/json")
                };
                
                var dataResponse = (await _newClient.SendAsync(dataRequestMessage)).LogIt();

                if (dataResponse.StatusCode != HttpStatusCode.NoContent)
                {
                    throw new Exception(set ? "Failed to register device!" : "Failed to unregister device!");
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(set ? "Failed to register device!" : "Failed to unregister device!");
                Console.WriteLine(exc.ToString());
                failedRequests++;
            }
        }

        public Task SetUserCultureAsync(string culture, string domain)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The flag is cleared even when the server call failed, because SetNotificationToken does
        /// not throw.
        /// </summary>
        public async Task UnregisterNotificationToken(string deviceid, string platform, string token)
        {
            await SetNotificationToken(deviceid, platform, token, false);
            _notificationTokenRegistered = false;
        }

        /// <summary>
        /// Tries to refresh the user from the server and feeds the outcome to the offline service.
        /// The user counts as logged in if the server returned a user or a cached user JSON exists.
        /// Either way, it returns false once the offline day count reaches 30. Example: cached JSON
        /// and 29 offline days gives true, while 30 days gives false.
        /// </summary>
        public async Task<bool> VerifyLogin()
        {
            try
            {
                string json;
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                    DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    json = _dataStorageService.GetData("User");
                }
                else
                {
                    json = await _secureStorage.GetUserAsync();
                }
                var user = await GetUserAsync();
                var updated = false;
                if (user != null)
                {
                    await _offlineService.UpdateUserSubscriptionsAsync(user);
                    updated = true;
                }
                await _offlineService.UpdateLastOnlineTime(updated);
                var isOffline = await _offlineService.GetOfflineDaysCount();
                if (isOffline >= 30)
                {
                    return false;
                }

                // The cached JSON is only checked for being non-empty. It is never parsed.
                LoggedIn = user is not null || !string.IsNullOrEmpty(json);
                if (LoggedIn)
                {
                    // Token renewal runs before the pending push registration, so the registration
                    // is sent with the refreshed token.
                    await CheckIfSessionTokenIsOld();
                    await ProceedWithPendingTokenRegistration();
                }

                return LoggedIn;
            }
            catch (HttpRequestException exc)
            {
                Console.WriteLine("GetUserAsync() throw an exception. No such host is known?");
                Console.WriteLine(exc.ToString());
                return false;
            }
        }
    }
}
