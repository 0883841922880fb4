using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Models.DTO;

namespace quasaBex.App.Shared.Services;

/// <summary>
/// REST calls to the fabric stash server.
/// </summary>
public interface IFabricStashApiService
{
    /// <summary>
    /// Every call takes a token that cancels the request.
    /// </summary>
    Task<RequestResult<GetFabricsResponse>> GetFabricsAsync(CancellationToken cancellationToken);
    Task<RequestResult<IEnumerable<FabricType>>> GetFabricsTypesAsync(CancellationToken cancellationToken);
    Task<RequestResult<IEnumerable<FabricMaterial>>> GetFabricMaterialsAsync(CancellationToken cancellationToken);
    Task<RequestResult<Fabric>> SaveFabricAsync(Fabric fabricDetails, CancellationToken cancellationToken);
    Task<RequestResult<string>> DeleteCustomFabricAsync(string fabricId, CancellationToken cancellationToken);
    Task<RequestResult<string>> RestoreFabricAsync(string fabricId, CancellationToken cancellationToken);
    Task<RequestResult<IEnumerable<Fabric>>> GetDeletedFabricsAsync(CancellationToken cancellationToken);
}

/// <summary>
/// The user's fabric stash, cached per session token.
/// </summary>
public interface IFabricStashService
{
    bool IsInitialized { get; set; }
    /// <summary>
    /// The cached list is used only when the caller passes allowCache true.
    /// </summary>
    Task<IEnumerable<Fabric>> GetCustomFabricsAsync(bool allowCache = false);
    Task<IEnumerable<FabricType>> GetFabricsTypesAsync();
    Task<IEnumerable<FabricComposition>> GetFabricCompositionsAsync();
    Task<RequestResult<Fabric>> SaveFabricAsync(Fabric fabricDetails);
    /// <summary>
    /// Unlike the API service, delete and restore report only success or failure, not the server's
    /// message.
    /// </summary>
    Task<bool> DeleteCustomFabricAsync(string fabricId);
    Task<bool> RestoreFabricAsync(string fabricId);
    Task<RequestResult<IEnumerable<Fabric>>> GetDeletedFabricsAsync();
}
