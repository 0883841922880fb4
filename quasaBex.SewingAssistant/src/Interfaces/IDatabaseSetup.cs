namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IDatabaseSetup interface contains the signature of DatabaseSetup
/// </summary>
public interface IDatabaseSetup
{
    /// <summary>
    /// UpgradeTablesIfNecessary method for dynamic changes in Database in Sewing Assistant
    /// </summary>
    /// <returns>Task value .</returns>
    Task UpgradeTablesIfNecessary();
    /// <summary>
    /// CacheImagesIfNecessary method for Caching Images in Sewing Assistant
    /// </summary>
    /// <returns>Task value .</returns>
    Task CacheImagesIfNecessary();
    /// <summary>
    /// SetDataCahceVariable method for Setting the DataCache variables in Sewing Assistant
    /// </summary>
    /// <returns>Task value .</returns>
    Task SetDataCahceVariable();
}
