/*
 * Talks to the remote design and font library over HTTP. Each query method builds a GET request
 * with an Accept: application/json header from the URLs in LibraryApiSetup, sends it on one shared
 * HttpClient, and deserializes the JSON reply with Newtonsoft.Json. InitializeAsync loads a stored
 * session token, which is then attached as a default header to every later request, so it should
 * run before calls that need the session. Every query method catches HTTP failures and exceptions,
 * writes them to the console, and returns an empty object, a null, or an unknown or forbidden
 * download status instead of throwing.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Web;

namespace Cyvarix.Crafting.Services
{
	public class LibraryAPI : ILibraryAPI
	{
		private readonly ISecureStorage _secureStorage;
		private readonly DataStorageService _dataStorageService;
		private readonly HttpClient _client;
		private readonly LibraryApiSetup _apiConfig;
		/// <summary>
		/// Backing field for SessionToken. It stays null until InitializeAsync finds a stored,
		/// non-empty token.
		/// </summary>
		private string? _sessionToken;

		public LibraryAPI(ISecureStorage secureStorage, DataStorageService dataStorageService, LibraryApiSetup apiConfig)
		{
			_secureStorage = secureStorage;
			_dataStorageService = dataStorageService;
			_apiConfig = apiConfig;
			// Redirects are not followed, so a 3xx reply counts as a non-success status and is
			// handled as a failure. Cookies set by responses are kept in the handler and sent back
			// on later requests.
			var clientHandler = new HttpClientHandler()
			{
				AllowAutoRedirect = false,
				UseCookies = true
			};
			// The 10-second timeout applies to every request; a timeout surfaces as an exception,
			// which each query method catches and logs.
			_client = new HttpClient(clientHandler)
			{
				Timeout = TimeSpan.FromSeconds(10)
			};
		}

		public string? SessionToken
        {
            get => _sessionToken;
            // All default headers are cleared before Session-Token is re-added. A null or empty
            // token therefore removes the header entirely, and any other default header on the
            // client is dropped too.
            private set
            {
                _sessionToken = value;

                _client.DefaultRequestHeaders.Clear();
                if (!string.IsNullOrEmpty(_sessionToken))
                {
                    _client.DefaultRequestHeaders.Add("Session-Token", _sessionToken);
                }
            }
        }

        public string BrowseLibraryUrl => _apiConfig.BrowseLibraryUrl;

        public async Task InitializeAsync()
		{
			// iOS and Mac Catalyst read the token through DataStorageService, and every other
			// platform reads it from secure storage. A missing or empty entry leaves the current
			// token and headers untouched.
			var sessionToken = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS)
										? _dataStorageService.GetData("SessionToken")
										: await _secureStorage.GetAsync("SessionToken");

			if (!string.IsNullOrEmpty(sessionToken))
				SessionToken = sessionToken;
		}

		/// <summary>
		/// Returns the deserialized categories on a 2xx reply. Any other status or an exception
		/// yields a new, empty CategoriesResult rather than null.
		/// </summary>
		public async Task<CategoriesResult> GetAllCategories()
		{
			try
			{
				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri(_apiConfig.CATEGORIES_URL)
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					var jsonResult = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<CategoriesResult>(jsonResult);
				}
				else Console.WriteLine(await response.Content.ReadAsStringAsync());

				return new CategoriesResult();

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return new CategoriesResult();
			}
		}

		/// <summary>
		/// Sends type=font and adds myPurchases=true only when purchased is set. Unlike the other
		/// queries, it returns null on a non-success reply or an exception, so callers must check
		/// for null.
		/// </summary>
		public async Task<FontsResult> GetAllFonts(bool purchased)
		{
			try
			{
				// ParseQueryString(string.Empty) gives an empty collection whose ToString()
				// produces a URL-encoded query string.
				var queryString = HttpUtility.ParseQueryString(string.Empty);
				if (purchased)
				{ queryString.Add("myPurchases", "true"); }
				queryString.Add("type", "font");

				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri($"{_apiConfig.FONTS_SEARCH_URL}?{queryString.ToString()}")
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					var jsonResult = await response.Content.ReadAsStringAsync();
					var result = JsonConvert.DeserializeObject<FontsSearchResult>(jsonResult);
					// Only the fonts list is kept. A body that deserializes to null makes this
					// line throw, and the catch then returns null.
					return new FontsResult(result.fonts);
				}
				else Console.WriteLine(await response.Content.ReadAsStringAsync());

				return null;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Turns a LibrarySearchRequest into query parameters for the design search endpoint and
		/// maps the V2 reply back to LibrarySearchResult.
		/// </summary>
		public async Task<LibrarySearchResult> SearchDesigns(LibrarySearchRequest request)
		{
			try
			{
				var queryString = HttpUtility.ParseQueryString(string.Empty);
				// Sort values other than the two listed in each switch add no order or orderKey
				// parameter at all.
				switch (request.SortDirection)
				{
					case LibrarySortDirection.Ascending:
						queryString.Add("order", "asc"); break;
					case LibrarySortDirection.Descending:
						queryString.Add("order", "desc"); break;
				}
				switch (request.SortKey)
				{
					case LibrarySortBy.PublishedDate:
						queryString.Add("orderKey", "publishedDate"); break;
					case LibrarySortBy.Name:
						queryString.Add("orderKey", "name"); break;
				}

				if (!string.IsNullOrWhiteSpace(request.SearchQuery))
				{
					queryString.Add("q", request.SearchQuery.Trim());
				}
				// The first page sends no offset; later pages send PageSize * (PageNumber - 1), e.g.
				// size 20 page 3 gives offset 40.
				if (request.PageNumber > 1 && request.PageSize > 0)
				{
					queryString.Add("offset", (request.PageSize * (request.PageNumber - 1)).ToString());
				}
				if (request.PageSize > 0)
				{
					queryString.Add("limit", request.PageSize.ToString());
				}
				// Categories and techniques are each sent as a single comma-joined value; an empty
				// list sends nothing.
				if (request.Categories.Count > 0)
				{
					queryString.Add("categories", string.Join(",", request.Categories));
				}
				if (request.Techniques.Count > 0)
				{
					queryString.Add("techniques", string.Join(",", request.Techniques));
				}
				// Each numeric filter is sent only when it is greater than zero, so 0 or a
				// negative value means no limit on that dimension.
				if (request.MaxColorBlockCount > 0)
				{
					queryString.Add("colorBlockCountMax", request.MaxColorBlockCount.ToString());
				}
				if (request.MaxStichCount > 0)
				{
					queryString.Add("stitchCountMax", request.MaxStichCount.ToString());
				}
				if (request.MinimumWidth > 0)
				{
					queryString.Add("widthMin", request.MinimumWidth.ToString());
				}
				if (request.MaximumWidth > 0)
				{
					queryString.Add("widthMax", request.MaximumWidth.ToString());
				}
				if (request.MinimumHeight > 0)
				{
					queryString.Add("heightMin", request.MinimumHeight.ToString());
				}
				if (request.MaximumHeight > 0)
				{
					queryString.Add("heightMax", request.MaximumHeight.ToString());
				}
				if (request.ShowFavouritesOnly)
				{
					queryString.Add("myFavorites", "true");
				}
				if (request.ShowPurchasedOnly)
				{
					queryString.Add("myPurchases", "true");
				}
				// The type parameter is always added and fixed to "crafting".
				queryString.Add("type", "crafting");

				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri($"{_apiConfig.DESIGN_SEARCH_URL}?{queryString.ToString()}")
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					var jsonResult = await response.Content.ReadAsStringAsync();
					var result = JsonConvert.DeserializeObject<LibrarySearchResultV2>(jsonResult);
					// A body that deserializes to null, such as the JSON literal null, returns
					// null. HTTP errors and exceptions return an empty LibrarySearchResult
					// instead.
					if (result == null)
					{
						return null;
					}
					else
					{
						// Copies the designs and paging fields from the V2 shape into the
						// LibrarySearchResult this method returns.
						var returnResult = new LibrarySearchResult
						{
							designs = result.designs,
							limit = result.limit,
							offset = result.offset,
							total = result.total,
						};

						return returnResult;
					}
				}
				else Console.WriteLine(await response.Content.ReadAsStringAsync());

				return new LibrarySearchResult();

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return new LibrarySearchResult();
			}
		}

		/// <summary>
		/// Uses the same sorting and paging translation as SearchDesigns, but sends no filters and
		/// no type parameter. The purchase filter goes out as purchases=true, not the myPurchases
		/// key used by GetAllFonts and SearchDesigns. Failures return an empty FontsSearchResult.
		/// </summary>
		public async Task<FontsSearchResult> SearchFonts(FontsSearchRequest request)
		{
			try
			{
				var queryString = HttpUtility.ParseQueryString(string.Empty);
				switch (request.SortDirection)
				{
					case LibrarySortDirection.Ascending:
						queryString.Add("order", "asc"); break;
					case LibrarySortDirection.Descending:
						queryString.Add("order", "desc"); break;
				}
				switch (request.SortKey)
				{
					case LibrarySortBy.PublishedDate:
						queryString.Add("orderKey", "publishedDate"); break;
					case LibrarySortBy.Name:
						queryString.Add("orderKey", "name"); break;
				}

				if (!string.IsNullOrWhiteSpace(request.SearchQuery))
				{ queryString.Add("q", request.SearchQuery.Trim()); }

				if (request.PageNumber > 1 && request.PageSize > 0)
				{
					queryString.Add("offset", (request.PageSize * (request.PageNumber - 1)).ToString());
				}
				if (request.PageSize > 0)
				{ queryString.Add("limit", request.PageSize.ToString()); }

				if (request.ShowPurchasedOnly)
				{ queryString.Add("purchases", "true"); }

				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri($"{_apiConfig.FONTS_SEARCH_URL}?{queryString.ToString()}")
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					var jsonResult = await response.Content.ReadAsStringAsync();
					var result = JsonConvert.DeserializeObject<FontsSearchResult>(jsonResult);
					return result;
				}
				else Console.WriteLine(await response.Content.ReadAsStringAsync());

				return new FontsSearchResult();

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return new FontsSearchResult();
			}
		}

		/// <summary>
		/// Puts sku into the {sku} placeholder of the configured URL. A non-success reply or an
		/// exception returns a blank Design rather than null.
		/// </summary>
		public async Task<Design> GetDesignInformation(string sku)
		{
			try
			{
				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri(_apiConfig.DESIGN_INFO_URL.Replace("{sku}", sku))
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					var jsonResult = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<Design>(jsonResult);
				}
				else Console.WriteLine(await response.Content.ReadAsStringAsync());

				return new Design();

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return new Design();
			}
		}

		/// <summary>
		/// Works the same way as GetDesignInformation but for fonts; failures return a blank Font.
		/// </summary>
		public async Task<Font> GetFontInformation(string sku)
		{
			try
			{
				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri(_apiConfig.FONTS_INFO_URL.Replace("{sku}", sku))
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					var jsonResult = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<Font>(jsonResult);
				}
				else Console.WriteLine(await response.Content.ReadAsStringAsync());

				return new Font();

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return new Font();
			}
		}

		/// <summary>
		/// Downloads the protected file for a SKU as raw bytes. The status starts as unknown and
		/// becomes success once the body has been read, or forbidden on HTTP 403. Any other failure
		/// keeps unknown and returns an empty LibraryDRMFile.
		/// </summary>
		public async Task<(GetLibraryDRMResult drmResult, LibraryDRMFile drmFile)> GetLibraryDRMFile(string sku, bool includePreview = true)
		{
			var drmResult = GetLibraryDRMResult.unknown;
			var drmFile = new LibraryDRMFile();
			try
			{
				var url = _apiConfig.GET_DRM_FILE_URL.Replace("{sku}", sku);
				if (includePreview)
				{ url += "?preview=true"; }

				var requestMessage = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri(url)
				};
				requestMessage.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

				var response = (await _client.SendAsync(requestMessage)).LogIt();
				if (response.IsSuccessStatusCode)
				{
					// The array is sized from the stream's Length and the stream is rewound before
					// reading, which requires a seekable content stream with a known length.
					var contentStream = await response.Content.ReadAsStreamAsync();
					var bytes = new byte[contentStream.Length];
					contentStream.Seek(0, System.IO.SeekOrigin.Begin);
					await contentStream.ReadAsync(bytes, 0, bytes.Length);
					contentStream.Dispose();

					drmResult = GetLibraryDRMResult.success;
					drmFile.FileBytes = bytes;
					// The file name is the first value of a custom response header.
					drmFile.FileName = response.Headers.GetValues("X-QuasaBexFilename").FirstOrDefault();
				}
				else
				{
					var errorText = await response.Content.ReadAsStringAsync();
					Console.WriteLine(errorText);
					if (response.StatusCode == HttpStatusCode.Forbidden)
					{
						drmResult = GetLibraryDRMResult.forbidden;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			return (drmResult, drmFile);
		}
	}
}
