/*
 * Fetches the latest what's-new entry together with its version string.
 */
using System.Threading.Tasks;
using Cyvarix.Crafting.Models.WhatsNew;

namespace Cyvarix.Crafting.Services;

public interface IWhatsNewService
{
    Task<(string VersionString, WhatsNewItem whatsNewItem)> GetLatestWhatsNewItemAsync();
}
