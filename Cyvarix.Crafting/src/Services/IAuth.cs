/*
 * Fetches the signed-in user, with forceRefresh to ask for a fresh lookup, and logs out.
 */
using System.Net.Http.Headers;
using System.Threading.Tasks;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Services;

public interface IAuth
{
    Task<User> GetUserAsync(bool forceRefresh = false);
    Task Logout();
}
