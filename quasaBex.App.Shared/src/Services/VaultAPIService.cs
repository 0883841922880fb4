/*
 * Talks to a remote file vault over HTTP: it searches, lists albums, downloads, renames, deletes,
 * uploads and replaces files, using endpoint URLs taken from the injected VaultApiConfig. Every
 * request goes through one HttpClient built in the constructor. The client's default headers carry
 * the session token, so InitializeAsync, which loads the token from storage and sets SessionToken,
 * should run before any call that needs an authenticated session. Each request method sends one
 * message, checks the status code, deserializes the JSON body with Newtonsoft.Json and, for file
 * details, fills in a thumbnail URL from the config. Failures are written to the console and
 * turned into an empty object, null or false; only PerformSearch lets cancellation reach the
 * caller.
 */
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Models.Vault;
using quasaBex.App.Shared.Utility;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace quasaBex.App.Shared.Services
{
    public class VaultAPIService : IVaultAPIService
    {
        readonly ISecureStorage _secureStorage;
        readonly IDataStorageService _dataStorageService;
        readonly HttpClient _client;
        readonly VaultApiConfig _apiConfig;

        /// <summary>
        /// Backing field for SessionToken; it stays null until InitializeAsync finds a non-empty
        /// stored token.
        /// </summary>
        string _sessionToken;

        public VaultAPIService(ISecureStorage secureStorage, IDataStorageService dataStorageService, VaultApiConfig apiConfig)
        {
            _secureStorage = secureStorage;
            _dataStorageService = dataStorageService;
            _apiConfig = apiConfig;

            // Redirects are not followed, so a 3xx reply reaches each method's IsSuccessStatusCode
            // check as a failure instead of being chased. Cookies set by the server are kept by
            // the handler and sent again on later requests through the same client.
            var handler = new HttpClientHandler() { AllowAutoRedirect = false, UseCookies = true, };
                                                                                                      
            // The 60-second timeout covers every request. When it expires HttpClient throws a
            // TaskCanceledException, which PerformSearch rethrows as cancellation and the other
            // methods catch and log like any other error.
            _client = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(60),
            };            
        }
        public string SessionToken
        {
            get
            {
                return _sessionToken;
            }
            private set
            {
                _sessionToken = value;

                // Clearing first means a replaced or emptied token never lingers. Setting null or
                // "" leaves the client with no default headers at all, including any added
                // elsewhere.
                _client.DefaultRequestHeaders.Clear();

                if (!string.IsNullOrEmpty(_sessionToken))
                {
                    // The same token is sent twice on every request made through _client: as a
                    // Bearer Authorization header and as a custom Session-Token header.
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionToken);
                    _client.DefaultRequestHeaders.Add("Session-Token", _sessionToken);
                }
            }
        }
        public string BrowseVaultUrl
        {
            get => _apiConfig.BrowseVaultUrl;
        }

        public async Task InitializeAsync()
        {
            // On Mac Catalyst and iOS the token is read from _dataStorageService. On other
            // platforms it comes from ISecureStorage. Both use the key "SessionToken".
            var sessionToken = DeviceInfo.Current.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS) ? _dataStorageService.GetData("SessionToken") : await _secureStorage.GetAsync("SessionToken");

            // A missing or empty stored token leaves SessionToken and the client headers as they
            // were.
            if (!String.IsNullOrEmpty(sessionToken))
            {
                SessionToken = sessionToken;
            }
        }
        /// <summary>
        /// Builds a JSON body holding only the filters that differ from their defaults and POSTs it
        /// to SEARCH_URL. For example, pageIndex 2, SortBy.Name, Ascending and keyword "cat" give
        /// an object with PageIndex 2, SortBy "Name", SortOrder "asc" and SearchKeyword "cat". The
        /// defaults alone send just SortBy "LastModified" and SortOrder "desc".
        /// </summary>
        public async Task<VaultSearchResponseData> PerformSearch(CancellationToken cancellationToken = default(CancellationToken), int pageIndex = 0, SortBy sortBy = SortBy.LastModified, SortDirection sortDirection = SortDirection.Descending, bool isStarred = false
            , string searchKeyword = "", List<string>? albums = null, List<string>? fileTypes = null, bool includeFilesWithoutAlbums = false)
        {
            // The short delay gives a cancelled token the chance to stop the search before any
            // request is sent. Task.Delay throws on cancellation, and because this runs outside
            // the try block the exception goes straight to the caller.
            await Task.Delay(50, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var queryParams = new Dictionary<string, object>();
                // Page 0 and any negative index are left out of the body.
                if (pageIndex > 0)
                {
                    queryParams.Add("PageIndex", pageIndex);
                }

                // An enum value outside these four cases adds no SortBy key.
                switch (sortBy)
                {
                    case SortBy.LastModified:
                        queryParams.Add("SortBy", "LastModified");
                        break;
                    case SortBy.Name:
                        queryParams.Add("SortBy", "Name");
                        break;
                    case SortBy.Size:
                        queryParams.Add("SortBy", "Size");
                        break;
                    case SortBy.Type:
                        queryParams.Add("SortBy", "Type");
                        break;
                }
                switch (sortDirection)
                {
                    case SortDirection.Ascending:
                    {
                            queryParams.Add("SortOrder", "asc");
                            break;
                        }
                    case SortDirection.Descending:
                        {
                            queryParams.Add("SortOrder", "desc");
                            break;
                        }
                }
                // Only true is sent; false is left out like the other defaults.
                if (isStarred)
                {
                    queryParams.Add("Starred", isStarred);
                }
                if (!String.IsNullOrEmpty(searchKeyword))
                {
                    queryParams.Add("SearchKeyword", searchKeyword);
                }
                // An empty list is treated the same as null and adds no key.
                if (albums != null && albums.Count > 0)
                {
                    queryParams.Add("SelectedAlbums", albums);
                }
                if (fileTypes != null && fileTypes.Count > 0)
                {
                    queryParams.Add("FileTypes", fileTypes);
                }
                if (includeFilesWithoutAlbums)
                {
                    queryParams.Add("Unsorted", true);
                }

                var jsonString = JsonConvert.SerializeObject(queryParams);

                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_apiConfig.SEARCH_URL)
                    , Content = new StringContent(jsonString, Encoding.UTF8, "application/json")
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                // Passing the token lets cancellation abort the HTTP send itself, not only the
                // initial delay.
                var response = (await _client.SendAsync(requestMessage, cancellationToken)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content;
                    
                    var content = await responseContent.ReadAsStringAsync();
                    var responseData = JsonConvert.DeserializeObject<VaultSearchResponseData>(content);

                    // If responseData or Results is null, the null-conditional comparison is false
                    // and the loop is skipped.
                    if (responseData?.Results?.Count > 0)
                    {
                        foreach (var vaultFileDetail in responseData.Results)
                        {
                            // Only entries that carry a thumbnail get a URL built from their Id.
                            // The others keep whatever ThumbnailURL the JSON gave them.
                            if (vaultFileDetail.FileThumbnail != null)
                            {
                                vaultFileDetail.ThumbnailURL = _apiConfig.GetThumbnailUrl(vaultFileDetail.Id);
                            }
                        }
                    }

                    // A body of JSON null deserializes to null, so this can still return null on
                    // success.
                    return responseData;
                }
                // On a non-success status the body is printed and an empty result is returned, so
                // callers get a non-null object.
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return new VaultSearchResponseData();
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from the token or from the client timeout, reaches the
                // caller as a new OperationCanceledException. Every other exception falls to the
                // handler below and becomes an empty result.
                throw new OperationCanceledException();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new VaultSearchResponseData();
            }
        }

        /// <summary>
        /// Fetches the album list with a GET to ALBUM_URL. It takes no cancellation token, so the
        /// request can only end by completing, failing or hitting the client timeout.
        /// </summary>
        public async Task<AlbumResponse> GetAlbums()
        {
            try
            {
                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(_apiConfig.ALBUM_URL)
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var response = (await _client.SendAsync(requestMessage)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // As in the search, a JSON null body yields null here despite a success
                    // status.
                    return JsonConvert.DeserializeObject<AlbumResponse>(content);
                }
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return new AlbumResponse();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new AlbumResponse();
            }
        }

        /// <summary>
        /// Downloads one file's raw bytes. It returns null both for a non-success status and for
        /// any exception, so callers cannot tell the two apart.
        /// </summary>
        public async Task<byte[]?> GetFileFromVault(string fileId)
        {
            try
            {
                // The id is placed in the URL by replacing every "{id}" in the FILE_URL template.
                var fetchFileURL = _apiConfig.FILE_URL.Replace("{id}", fileId);

                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(fetchFileURL)
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var response = (await _client.SendAsync(requestMessage)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    Stream contentStream = await response.Content.ReadAsStreamAsync();
                    // The array is sized from the stream's Length, and the stream is rewound to
                    // its start before a single read fills it.
                    byte[] bytes = new byte[contentStream.Length];
                    contentStream.Seek(0, System.IO.SeekOrigin.Begin);
                    await contentStream.ReadAsync(bytes, 0, bytes.Length);

                    contentStream.Dispose();

                    return bytes;
                }
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Renames a file with a PUT to the RENAME_URL template and returns the server's
        /// deserialized result, or null on any failure.
        /// </summary>
        public async Task<VaultFileRenameResult?> RenameFile(string fileId, string newTitle)
        {
            try
            {
                var renameFileURL = _apiConfig.RENAME_URL.Replace("{id}", fileId);

                // The new title is serialized as a bare JSON string: My file becomes "My file"
                // with quotes, and that is the whole request body.
                var jsonString = JsonConvert.SerializeObject(newTitle);

                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Put,
                    RequestUri = new Uri(renameFileURL)
                    , Content = new StringContent(jsonString, Encoding.UTF8, "application/json")
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var response = (await _client.SendAsync(requestMessage)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<VaultFileRenameResult>(content);
                }
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Sends a DELETE for one file. It returns true for any 2xx status without reading the
        /// body, and false for other statuses or exceptions.
        /// </summary>
        public async Task<bool> DeleteFile(string fileId)
        {
            try
            {
                var deleteFileURL = _apiConfig.DELETE_URL.Replace("{id}", fileId);

                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri(deleteFileURL)
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var response = (await _client.SendAsync(requestMessage)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uploads new content as multipart form data in a single part named "file". That part
        /// carries fileName as its file name and the bytes unchanged.
        /// </summary>
        public async Task<VaultFileDetail?> UploadFile(string fileName, byte[] fileContents)
        {
            try
            {
                var formData = new MultipartFormDataContent();
                // The outer multipart content also gets a plain form-data Content-Disposition
                // header.
                formData.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");

                var fileContent = new ByteArrayContent(fileContents);
                formData.Add(fileContent, "file", fileName);

                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_apiConfig.UPLOAD_URL),
                    Content = formData
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var response = (await _client.SendAsync(requestMessage)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var responseData = JsonConvert.DeserializeObject<VaultFileDetail>(content);
                    if (responseData != null)
                    {
                        // Unlike the search, the thumbnail URL is set whenever details come back,
                        // without checking FileThumbnail.
                        responseData.ThumbnailURL = _apiConfig.GetThumbnailUrl(responseData.Id);
                    }

                    return responseData;
                }
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Replaces the content of an existing file with a multipart PUT to the UPDATE_FILE_URL
        /// template. The form matches the one UploadFile sends.
        /// </summary>
        public async Task<VaultFileDetail?> UpdateFile(string fileId, string fileName, byte[] fileContents)
        {
            try
            {
                // A blank id throws inside the try block, so the catch below turns it into a
                // console message and null, the same result as a failed request.
                if (string.IsNullOrWhiteSpace(fileId))
                {
                    throw new Exception("invalid file id");
                }

                var formData = new MultipartFormDataContent();
                formData.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");

                var fileContent = new ByteArrayContent(fileContents);
                formData.Add(fileContent, "file", fileName);

                var updateFileURL = _apiConfig.UPDATE_FILE_URL.Replace("{id}", fileId);

                var requestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Put,
                    RequestUri = new Uri(updateFileURL),
                    Content = formData
                };
                requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var response = (await _client.SendAsync(requestMessage)).LogIt();
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var responseData = JsonConvert.DeserializeObject<VaultFileDetail>(content);
                    if (responseData != null)
                    {
                        // The thumbnail URL is built from the Id the server returns, not from the
                        // fileId argument.
                        responseData.ThumbnailURL = _apiConfig.GetThumbnailUrl(responseData.Id);
                    }

                    return responseData;
                }
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }        
    }
}
