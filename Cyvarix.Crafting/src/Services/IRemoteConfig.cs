/*
 * Loads remote configuration, with an option to fetch and activate it, and reads string values by
 * key.
 */
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

//Any string key works
public interface IRemoteConfig
{
    public Task InitializeAsync(bool fetchAndActivate = true);

    public string GetString(string key);
}
