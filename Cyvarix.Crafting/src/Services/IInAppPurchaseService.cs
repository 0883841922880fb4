namespace Cyvarix.Crafting.Services;

/// <summary>
/// The app store's in-app purchase of subscription plans, as SubscriptionPageViewModel drives it.
/// </summary>
public interface IInAppPurchaseService
{
    event Action<string, string, string, string, string, string, string, bool> OnPurchaseCompleted;
    event Action<bool> OnRestoreCompleted;
    event Action<string> OnPurchaseCancelled;
    event Action<string, string> OnPurchaseFailed;
    event Action<bool> OnSubscriptionConflictChecked;

    /// <param name="productInfo">name, product id, price of each fetched product</param>
    /// <param name="purchaseCompleted">transaction id, original id, product id, currency, price, storefront, expiry date, auto-renewing</param>
    /// <param name="restoreCompleted">whether the restore succeeded</param>
    void Initialize(Action<string, string, string> productInfo,
        Action<string, string, string, string, string, string, string, bool> purchaseCompleted,
        Action<bool> restoreCompleted);
    void FetchProductInfo(string[] productIds);
    void Purchase(string productId, string mobileId, string accountId);
    void Restore();
    void IsProductAlreadyPurchased(string productId, Action<bool> result);
}

/// <summary>
/// Stand-in for the app store billing, which this build has no store for: it answers "unpaid".
/// No product is offered, nothing is owned, a purchase fails and a restore finds nothing.
/// </summary>
public class InAppPurchaseServiceUnpaid : IInAppPurchaseService
{
    private Action<bool> _restoreCompleted;

    public event Action<string, string, string, string, string, string, string, bool> OnPurchaseCompleted;
    public event Action<bool> OnRestoreCompleted;
    public event Action<string> OnPurchaseCancelled;
    public event Action<string, string> OnPurchaseFailed;
    public event Action<bool> OnSubscriptionConflictChecked;

    public void Initialize(Action<string, string, string> productInfo,
        Action<string, string, string, string, string, string, string, bool> purchaseCompleted,
        Action<bool> restoreCompleted) => _restoreCompleted = restoreCompleted;

    public void FetchProductInfo(string[] productIds) { }

    public void Purchase(string productId, string mobileId, string accountId) =>
        OnPurchaseFailed?.Invoke(productId, "In-app purchases are not available.");

    public void Restore()
    {
        _restoreCompleted?.Invoke(false);
        OnRestoreCompleted?.Invoke(false);
    }

    public void IsProductAlreadyPurchased(string productId, Action<bool> result) => result(false);
}
