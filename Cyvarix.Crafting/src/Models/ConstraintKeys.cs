/*
 * Gathers shared constant strings and numbers used as dictionary keys, preference names, file type
 * tags, folder names and fixed web addresses. Callers compare against the same constants, so they
 * must not change.
 */
namespace Cyvarix.Crafting.Models;

public class ConstraintKeys
{
    public const string DontHookQuasaBexMessagesInCraftingMachineHome = "DontHookQuasaBexMessagesInCraftingMachineHome";
    public const string ProjectWebpageUrl = "https://www.vendor.example/pages/help?hcUrl=%2Fen-US%2Farticles%2Four-crafting-and-cutting-family-112580";
    public const string SingerMainWebsiteUrl = "https://help.vendor.example/en-US/articles/our-crafting-and-cutting-family-112580";
    public const string DefaultProjectName = "Untitled";
    public const string ReadyToSyncDir = "ready-to-sync";
    public const string CCMType = "ccm";
    public const string JsonType = "json";
    /// <summary>
    /// Interval in milliseconds, for example 30000 gives 30 seconds.
    /// </summary>
    public const int VaultSynchronizationTime = 30000; //30000ms = 30s

    /// <summary>
    /// Names used as keys in parameter and result dictionaries passed between pages and popups.
    /// </summary>
    public const string SetNewProjectName = "SetNewProjectName";
    public const string ShouldOpenFile = "ShouldOpenFile";
    public const string InsertingImageFromHomePage = "InsertingImageFromHomePage";
    public const string FolderPath = "FolderPath";
    public const string FileID = "FileID";
    public const string ProjectName = "ProjectName";
    public const string CommonDialogResult = "CommonDialogResult";
    public const string CommonDialogMessage = "CommonDialogMessage";

    /// <summary>
    /// The defaults modal writes both of these as true into its close result, alongside a "Units"
    /// entry.
    /// </summary>
    public const string DefaultDefined = "DefaultDefined";
    public const string CraftingDefaultDefined = "CraftingDefaultDefined";

    public const string EmbroideryUnitsKey = "unit_Embroidery";

    public const string CloseDocument = "CloseDocument";

    public const string CheckForUpdateAfterNavigatedTo = "CheckForUpdateAfterNavigatedTo";
    public const string HelpInfoPopupShown = "HelpInfoPopupShown";
}
