/*
 * Reads machine and hoop catalogs as JSON strings from remote config. "machines" holds the machine
 * list, and each machine's HoopList names the config key that holds its hoops. GetHoopsAsync keeps
 * hoops that the machine supports and that are marked available, then sorts them.
 */
using Cyvarix.Crafting.Models;
using quasaBex.SewingAssistant.Services;
using Newtonsoft.Json;

namespace quasaBex.DesignPlacement.Services;

public interface IHoopService
{
	Task<ICollection<Hoop>> GetHoopsAsync(string productId);
	Task<ICollection<Machine>> GetMachinesAsync();
}

public class HoopService : IHoopService
{
	private readonly IRemoteConfig _remoteConfig;

	public HoopService(IRemoteConfig remoteConfig)
	{
		_remoteConfig = remoteConfig;
	}


	public async Task<ICollection<Hoop>> GetHoopsAsync(string productId)
	{
		await InitializeAsync();
		var machines = await GetMachinesAsync();
		var machine = machines.FirstOrDefault(m => m.ProductIdentifier == productId);
		// An unknown productId yields an empty list rather than an error.
		if (machine == null) return Array.Empty<Hoop>();
		
		var list = _remoteConfig.GetString(machine.HoopList);
		if(string.IsNullOrEmpty(list)) return new Hoop[0];
		var hoops = JsonConvert.DeserializeObject<Hoop[]>(list)
			.Where(h => machine.SupportedHoopIdentifiers.Any(i => i == h.Identifier) && h.IsAvailable);
		// For "hv_hoops", the largest hoops come first, for example heights 200 then 100. Other
		// lists sort smallest first, giving 100 then 200. Width breaks ties.
		if (machine.HoopList == "hv_hoops")
		{
			return hoops.OrderByDescending(h => h.Height).ThenByDescending(h => h.Width).ToArray();
		}
		else
		{
			return hoops.OrderBy(h => h.Height).ThenBy(h => h.Width).ToArray();
		}
	}

	public async Task<ICollection<Machine>> GetMachinesAsync()
	{
		await InitializeAsync();
		var list = _remoteConfig.GetString("machines");
		return string.IsNullOrEmpty(list) ? new Machine[0] : JsonConvert.DeserializeObject<Machine[]>(list);
	}

	/// <summary>
	/// Does nothing; it returns a completed task.
	/// </summary>
	private Task InitializeAsync() => Task.CompletedTask;
}
