/*
 * Declares the contract for saving and loading a user's subscriptions, recording the last online
 * time, counting offline days and managing an offline warning.
 */
using EmbroideryApp.Models;
using Microsoft.Maui;
using System.Text.Json;

namespace EmbroideryApp.Services {
    public interface IOfflineService {
        Task UpdateUserSubscriptionsAsync(User user);
        Task<User> GetUserSubscriptionsAsync();
        Task UpdateLastOnlineTime(bool connected);
        Task<int> GetOfflineDaysCount();
        void ResetOfflineWarningFlag();
        bool OfflineWarningNeedsDisplaying(out string msg);
    }
}
