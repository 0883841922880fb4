/*
 * Holds account data models: a user whose purchased subscriptions each list access strings. It
 * also offers two ways of collecting the access strings of current subscriptions. The first takes
 * subscriptions that expire after now and joins their arrays into one. The second lazily yields
 * the access strings of subscriptions that started at least a day ago and do not expire within the
 * next day, skipping null entries.
 */
using System.Collections.Generic;

namespace quasaBex.App.Shared.Models;

public class PurchasedSubscription {
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime? SubscribedDate { get; set; }
    public DateTime? CancelledDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public bool Autorenewal { get; set; }
    public long PeriodicityInMonths { get; set; }
    public long? MaximumDesktopActivations { get; set; }
    public string[] Access { get; set; }
    public string SourceDescription { get; set; }
}

public class User {
    public long Id { get; set; }
    public Guid SewnetId { get; set; }
    public string Email { get; set; }
    public object PhoneNumber { get; set; }
    public object Gender { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public object Address1 { get; set; }
    public object City { get; set; }
    public object State { get; set; }
    public object PostalCode { get; set; }
    public string Country { get; set; }
    public long BirthMonth { get; set; }
    public object BirthYear { get; set; }
    public string PreferredCulture { get; set; }
    public PurchasedSubscription[] PurchasedSubscriptions { get; set; }
    public string[] Access { get; set; }
    public object[] QuasaBexActiveDevices { get; set; }
    public string MobileId { get; set; }
}

public static class UserExtensions {
    public static IEnumerable<string> EnumerateSubscriptionFeatures(this User user) {
        if (user?.PurchasedSubscriptions is not null && user.PurchasedSubscriptions.Any()) {
            // A null ExpirationDate makes the lifted comparison false, so subscriptions without an
            // expiration are left out here.
            var query = user.PurchasedSubscriptions
                .Where(sub => DateTime.Now < sub.ExpirationDate)
                .Select(sub => sub.Access);
            if (query.Any()) {
                // Arrays are joined pairwise in order, keeping duplicates; for example ["a"] and
                // ["a","b"] give ["a","a","b"].
                return query.Aggregate((strings1, strings2) => { return strings1.Concat(strings2).ToArray(); });
            }
        }
        return new string[0];
    }

    public static IEnumerable<string> EnumerateSubscriptionFeatures2(this User user) {
        if (user?.PurchasedSubscriptions is not null) {
            // As an iterator, this body runs when enumeration starts, so "now" is taken afresh for
            // each enumeration.
            var now = DateTime.Now;
            var nowMinus1day = now - TimeSpan.FromDays(1);
            var nowPlus1day = now + TimeSpan.FromDays(1);

            foreach (var sub in user.PurchasedSubscriptions) {
                if (sub is null) continue;
                var access = sub.Access;
                if (access is null) continue;

                // The subscription must have started at least 24 hours ago; one started 12 hours
                // ago is skipped, as is a null date.
                if (sub.SubscribedDate is null || nowMinus1day < sub.SubscribedDate)
                    continue;

                // A null expiration counts as open-ended; one expiring in 20 hours is skipped
                // because now plus a day is later.
                if (sub.ExpirationDate is not null && nowPlus1day > sub.ExpirationDate.Value)
                    continue;

                foreach (var a in access) {
                    yield return a;
                }
            }
        }
    }
}
