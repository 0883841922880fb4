/*
 * Wraps the vault's HTTP endpoints behind one shared HttpClient, taking every URL from
 * VaultApiSetup. InitializeAsync loads a stored session token, and the private SessionToken setter
 * turns it into Bearer and Session-Token default headers, so calls made before InitializeAsync
 * finds a token go out without them. Each operation builds a request, filling any {id} in the URL
 * template, and sends it. A success body is read as JSON with Newtonsoft. Any non-success status
 * or exception is written to the console and turned into an empty result, null or false, so
 * callers never see the exception.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Services;

public class Vault2API : IVault2API
{
	private readonly ISecureStorage _secureStorage;
	private readonly DataStorageService _dataStorageService;
	/// <summary>
	/// One client for all calls, so default headers set through SessionToken apply to every request
	/// it sends.
	/// </summary>
	private readonly HttpClient _client;
	private readonly VaultApiSetup _apiConfig;

	public Vault2API(ISecureStorage secureStorage, DataStorageService dataStorageService, VaultApiSetup apiConfig)
	{
		_secureStorage = secureStorage;
		_dataStorageService = dataStorageService;
		_apiConfig = apiConfig;

		// With auto-redirect off, a 3xx response comes back as is, fails IsSuccessStatusCode and
		// is handled as a failure; cookies from responses are kept and resent by this handler.
		var _handler = new HttpClientHandler()
		{
			AllowAutoRedirect = false,
			UseCookies = true,
		};
		_client = new HttpClient(_handler);
		// A request that runs past 60 seconds throws, and each method's catch turns that into its
		// failure value.
		_client.Timeout = TimeSpan.FromSeconds(60);
	}
	/// <summary>
	/// Stays null until InitializeAsync reads a non-empty stored token.
	/// </summary>
	private string _sessionToken = null;

	public string SessionToken
	{
		get { return _sessionToken; }
		// Clearing first drops every default header, including the old token pair. A null or empty
		// value therefore leaves requests with no auth headers at all.
		private set
		{
			_sessionToken = value;
			_client.DefaultRequestHeaders.Clear();
			if (!string.IsNullOrEmpty(_sessionToken))
			{
				_client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _sessionToken);
				_client.DefaultRequestHeaders.Add("Session-Token", _sessionToken);
			}
		}
	}

	public string BrowseVaultUrl => _apiConfig.BrowseVaultUrl;

	public async Task InitializeAsync()
	{
		// Mac Catalyst and iOS read the token from DataStorageService; other platforms read it
		// from secure storage. Both use the key "SessionToken".
		var sessionToken = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS) ? _dataStorageService.GetData("SessionToken") : await _secureStorage.GetAsync("SessionToken");
		// An empty or missing stored token leaves the current token and headers as they are.
		if (!string.IsNullOrEmpty(sessionToken))
		{
			this.SessionToken = sessionToken;
		}
	}

	/// <summary>
	/// Puts into the JSON body only the values that differ from their defaults, plus the sort field
	/// and sort order, which are always sent for known enum values.
	/// </summary>
	public async Task<Models.Vault.VaultSearchResult> PerformSearch(
		int pageIndex = 0,
		Models.Vault.SortBy sortBy = Models.Vault.SortBy.LastModified,
		Models.Vault.SortDirection sortDirection = Models.Vault.SortDirection.Descending,
		bool isStarred = false,
		string searchKeyword = "", List<string> albums = null, List<string> fileTypes = null, bool includeFilesWithoutAlbums = false)
	{
		try
		{
			var searchRequest = new Dictionary<string, object>();

			// Page 0 and negative indexes add no PageIndex key.
			if (pageIndex > 0)
			{
				searchRequest.Add("PageIndex", pageIndex);
			}

			// A SortBy value outside these four cases adds no SortBy key.
			switch (sortBy)
			{
				case Models.Vault.SortBy.LastModified: searchRequest.Add("SortBy", "LastModified"); break;
				case Models.Vault.SortBy.Name: searchRequest.Add("SortBy", "Name"); break;
				case Models.Vault.SortBy.Size: searchRequest.Add("SortBy", "Size"); break;
				case Models.Vault.SortBy.Type: searchRequest.Add("SortBy", "Type"); break;
			}

			switch (sortDirection)
			{
				case Models.Vault.SortDirection.Ascending: searchRequest.Add("SortOrder", "asc"); break;
				case Models.Vault.SortDirection.Descending: searchRequest.Add("SortOrder", "desc"); break;
			}
			// False is not sent at all; only true adds Starred.
			if (isStarred)
			{
				searchRequest.Add("Starred", isStarred);
			}

			if (!string.IsNullOrEmpty(searchKeyword))
			{
				searchRequest.Add("SearchKeyword", searchKeyword);
			}
			if (albums != null && albums.Count > 0)
			{
				searchRequest.Add("SelectedAlbums", albums);
			}
			if (fileTypes != null && fileTypes.Count > 0)
			{
				searchRequest.Add("FileTypes", fileTypes);
			}
			if (includeFilesWithoutAlbums == true)
			{
				searchRequest.Add("Unsorted", true);
			}
			// Example: pageIndex 2, SortBy.Name, Ascending and keyword "cat" give
			// {"PageIndex":2,"SortBy":"Name","SortOrder":"asc","SearchKeyword":"cat"}.
			var body = Newtonsoft.Json.JsonConvert.SerializeObject(searchRequest);
			var request = new HttpRequestMessage
			{
				Method = HttpMethod.Post,
				RequestUri = new Uri(_apiConfig.SEARCH_URL),
				Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json")
			};
			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				var results = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Vault.VaultSearchResult>(responseContent);

				// Only results that carry a fileThumbnail get a ThumbnailURL; the others keep
				// whatever was deserialized.
				if (results?.results?.Count > 0)
				{
					foreach (var r in results.results)
					{
						if (r.fileThumbnail != null)
						{
							r.ThumbnailURL = _apiConfig.GetThumbnailUrl(r.id);
						}
					}
				}
				// Can be null if the success body deserializes to null.
				return results;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				// A failure yields a new empty result, the same as the catch below.
				return new Models.Vault.VaultSearchResult();
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return new Models.Vault.VaultSearchResult();
		}
	}
	public async Task<Models.Vault.AlbumResponse> GetAlbums()
	{
		try
		{
			var request = new HttpRequestMessage
			{
				Method = HttpMethod.Get,
				RequestUri = new Uri(_apiConfig.ALBUM_URL)
			};
			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				var albums = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Vault.AlbumResponse>(responseContent);
				return albums;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				return new Models.Vault.AlbumResponse();
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return new Models.Vault.AlbumResponse();
		}
	}

	/// <summary>
	/// Returns the raw file bytes, or null on a non-success status or any exception.
	/// </summary>
	public async Task<byte[]?> GetFileFromVault(string fileId)
	{
		try
		{
			var api = _apiConfig.FILE_URL;
			api = api.Replace("{id}", fileId);
			var request = new HttpRequestMessage
			{
				Method = HttpMethod.Get,
				RequestUri = new Uri(api)
			};

			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				var contentStream = await response.Content.ReadAsStreamAsync();
				// The array is sized from the stream's reported Length and filled from position 0.
				byte[] bytes = new byte[(int)contentStream.Length]; // convert to byte[]
				contentStream.Seek(0, SeekOrigin.Begin);
				await contentStream.ReadAsync(bytes, 0, bytes.Length);
				contentStream.Dispose();
				return bytes;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				return null;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return null;
		}
	}

	public async Task<Models.Vault.VaultFileRenameResult?> RenameFile(string fileId, string newTitle)
	{
		try
		{
			var api = _apiConfig.RENAME_URL;
			api = api.Replace("{id}", fileId);
			var request = new HttpRequestMessage
			{
				Method = HttpMethod.Put,
				RequestUri = new Uri(api),
				Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(newTitle), System.Text.Encoding.UTF8, "application/json")
			};

			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				var songCovers = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Vault.VaultFileRenameResult>(responseContent);
				return songCovers;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				return null;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return null;
		}
	}

	public async Task<bool> DeleteFile(string fileId)
	{
		try
		{
			var api = _apiConfig.DELETE_URL;
			api = api.Replace("{id}", fileId);
			var request = new HttpRequestMessage
			{
				Method = HttpMethod.Delete,
				RequestUri = new Uri(api)
			};

			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				// Success is decided by status code alone; the body is not read.
				return true;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				return false;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return false;
		}
	}

	public async Task<Models.Vault.FileDetails?> UploadFile(string fileName, byte[] fileContents)
	{
		try
		{
			// Builds a multipart body with a single part named "file" that carries fileName as its
			// file name.
			var form = new MultipartFormDataContent();
			form.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data");
			var content = new ByteArrayContent(fileContents);
			form.Add(content, "file", fileName);

			var request = new HttpRequestMessage
			{
				Method = HttpMethod.Post,
				RequestUri = new Uri(_apiConfig.UPLOAD_URL),
				Content = form
			};
			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				var fileDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Vault.FileDetails>(responseContent);

				if (fileDetails != null)
				{
					// The thumbnail URL is built from the returned id whether or not the file has
					// a thumbnail, unlike in PerformSearch.
					fileDetails.ThumbnailURL = _apiConfig.GetThumbnailUrl(fileDetails.id);
				}
				return fileDetails;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				return null;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return null;
		}
	}

	public async Task<Models.Vault.FileDetails?> UpdateFile(string fileId, string fileName, byte[] fileContents)
    {
        try
        {
			// A null, empty or whitespace id throws here. The catch below logs "invalid file id"
			// and returns null, and no request is sent.
			if(string.IsNullOrWhiteSpace(fileId))
            {
				throw new Exception("invalid file id");
            }

			var form = new MultipartFormDataContent();
			form.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data");
			var content = new ByteArrayContent(fileContents);
			form.Add(content, "file", fileName);

			// Same path as DELETE_URL; the PUT method sets this apart from a delete.
			var api = _apiConfig.UPDATE_FILE_URL.Replace("{id}", fileId);

			var request = new HttpRequestMessage
			{
                Method = HttpMethod.Put,
				RequestUri = new Uri(api),
				Content = form
			};
			request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

			var response = (await _client.SendAsync(request)).LogIt();
			if (response.IsSuccessStatusCode)
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				var fileDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Vault.FileDetails>(responseContent);

				if (fileDetails != null)
				{
					fileDetails.ThumbnailURL = _apiConfig.GetThumbnailUrl(fileDetails.id);
				}
				return fileDetails;
			}
			else
			{
				var responseContent = await response.Content.ReadAsStringAsync();
				Console.WriteLine(responseContent);
				return null;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return null;
		}
	}

}
