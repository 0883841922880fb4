/*
 * Caches the user's custom fabrics on top of IFabricStashApiService, tying the cache to the
 * session token held in ApiConfig. GetCustomFabricsAsync returns the cached list only when caching
 * is allowed, the service is initialized and the remembered token still matches the current one.
 * Otherwise it refetches, marks every fabric as custom, converts its timestamps to local time and
 * sorts the list by last change, newest first. A successful save, delete or restore clears
 * IsInitialized so the next read refetches. The type, composition and trash calls pass straight
 * through without caching.
 */
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Models.DTO;

namespace quasaBex.App.Shared.Services;
public class FabricStashService : IFabricStashService
{
	#region Constructor

	public FabricStashService(IFabricStashApiService fabricStashApiService,
									   ApiConfig apiConfig)
	{
        _fabricStashApiService = fabricStashApiService;
		_apiConfig = apiConfig;
	}

	#endregion

	#region Properties


	/// <summary>
	/// Set only after a successful fetch, and cleared by any successful write or reset. Because it
	/// is public, outside code can also force a refetch by clearing it.
	/// </summary>
	public bool IsInitialized { get; set; }

	#endregion

	#region Methods

	public async Task<IEnumerable<Fabric>> GetCustomFabricsAsync(bool allowCache = false)
    {
		// A remembered token that differs from the current one means the session changed since the
		// last fetch, so cached data is dropped before anything else.
		if (!string.IsNullOrEmpty(_sessionToken) && !_sessionToken.Equals(_apiConfig.SessionToken))
		{
			ResetData();
		}

		// Example: after a fetch under token "A", a call with allowCache true and the token still
		// "A" returns the cached list without a request. With allowCache false it always goes to
		// the server.
		if (IsInitialized && allowCache)
		{
			if (!string.IsNullOrEmpty(_sessionToken) && _sessionToken.Equals(_apiConfig.SessionToken))
			{
				return _customFabrics;
			}
			ResetData();
		}

		// A failure other than Unauthorized leaves the previous list in place, so callers may get
		// stale data, or null if nothing was ever loaded.
		var result = await _fabricStashApiService.GetFabricsAsync(default);

		if (result.IsValid && result.Data != null)
        {
			GetFabricsResponse? response = result.Data;

			_customFabrics = ProcessFabricData(response.Fabrics);
			_sessionToken = _apiConfig.SessionToken;
			IsInitialized = true;
		}
		else
		{
            if(result.StatusCode == RequestStatusCode.Unauthorized)
            {
                //log out wrong sessionID or expired sessionID
                ResetData();
            }
		}

		return _customFabrics;
    }

	public async Task<IEnumerable<FabricType>> GetFabricsTypesAsync()
	{
		var result = await _fabricStashApiService.GetFabricsTypesAsync(default);
		// Data is null when the request failed, so callers get null rather than an empty list.
		return result.Data;
	}

    public async Task<IEnumerable<FabricComposition>> GetFabricCompositionsAsync()
    {
        IEnumerable<FabricComposition>? fabricCompositions = null;
        // Each material's Id and Name are copied into a FabricComposition; the result stays null
        // when Data is null.
        var result = await _fabricStashApiService.GetFabricMaterialsAsync(default);

        if (result.Data != null)

            fabricCompositions = result.Data.Select(material => new FabricComposition
            {
                MaterialId = material.Id,
                Name = material.Name
            });

        return fabricCompositions;
    }

	public async Task<RequestResult<Fabric>> SaveFabricAsync(Fabric fabricDetails)
	{
        RequestResult<Fabric> result = await _fabricStashApiService.SaveFabricAsync(fabricDetails, default);

		if (result.IsValid)
		{
            IsInitialized = false;  // we need to get the latest version
        }

		return result;
	}

    public async Task<bool> DeleteCustomFabricAsync(string fabricId)
	{
		RequestResult<string> result = await _fabricStashApiService.DeleteCustomFabricAsync(fabricId, default);
		if (result.IsValid)
		{
			IsInitialized = false;  // we need to get the latest version
		}
		return result.IsValid;
    }

    public async Task<bool> RestoreFabricAsync(string fabricId)
    {
        RequestResult<string> result = await _fabricStashApiService.RestoreFabricAsync(fabricId, default);

        if (result.IsValid)
        {
            IsInitialized = false;  // we need to get the latest version
        }
        return result.IsValid;
    }

	public async Task<RequestResult<IEnumerable<Fabric>>> GetDeletedFabricsAsync()
	{
		// Passed through untouched so the caller keeps the status and message. Deleted fabrics are
		// neither cached nor time-converted here.
		return await _fabricStashApiService.GetDeletedFabricsAsync(default);
	}

    #endregion

    #region Private

	/// <summary>
	/// Changes each fabric in place before sorting, so the returned sequence holds the same objects
	/// as the input.
	/// </summary>
	private IEnumerable<Fabric> ProcessFabricData(IEnumerable<Fabric> fabrics)
    {
		foreach (var fabric in fabrics)
		{
			fabric.IsCustom = true;
			fabric.CreatedAt = DateTimeHelper.ConvertUtcToLocal(fabric.CreatedAt);
			fabric.LastModified = DateTimeHelper.ConvertUtcToLocal(fabric.LastModified);
			
			// DeletedAt is nullable, so only a present value is converted.
			if(fabric.DeletedAt is not null)
				fabric.DeletedAt = DateTimeHelper.ConvertUtcToLocal(fabric.DeletedAt.Value);
		}

		// Sorting uses LastModified after its local conversion, putting the most recently changed
		// fabric first.
		return fabrics.OrderByDescending(x => x.LastModified);
    }

 

    /// <summary>
    /// Clearing the token as well means the next GetCustomFabricsAsync skips the token comparison
    /// and fetches afresh.
    /// </summary>
    private void ResetData()
    {
        _sessionToken = null;
        IsInitialized = false;

		_customFabrics = null;
    }

    #endregion

    #region Fields

    private IEnumerable<Fabric> _customFabrics;
	private readonly IFabricStashApiService _fabricStashApiService;
	private readonly ApiConfig _apiConfig;

	//track session to clear data if session token changes (login/logout etc)
	private string? _sessionToken;


	#endregion
}
