/*
 * Declares offline support: caching user subscriptions, recording last-online time, counting
 * offline days and a resettable warning flag.
 */
using System.Threading.Tasks;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Services
{
    public interface IOfflineService
    {
        Task UpdateUserSubscriptionsAsync(User user);
        Task<User> GetUserSubscriptionsAsync();
        Task UpdateLastOnlineTime(bool connected);
        Task<int> GetOfflineDaysCount();
        void ResetOfflineWarningFlag();
        bool OfflineWarningNeedsDisplaying(out string msg);
    }
}
