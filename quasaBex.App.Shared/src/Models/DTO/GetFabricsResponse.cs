namespace quasaBex.App.Shared.Models.DTO;

/// <summary>
/// Data carried by the result of IFabricStashApiService.GetFabricsAsync.
/// </summary>
public class GetFabricsResponse
{
    public IEnumerable<Fabric> Fabrics { get; set; }
}
