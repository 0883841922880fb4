/*
 * Persists on/off flags for in-app walkthroughs and the app-tour coach mark in IPreferences, one
 * boolean key per flag. Every access reads or writes the store directly, with no caching. A key
 * that was never written reads as true, except the coach mark, which reads false. Reset and Set
 * write the same ten general walkthrough keys to false or true, the crafting pair has its own bulk
 * methods, and BeginAppTour clears the coach mark and then calls Reset.
 */
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.Services;

public class WalkthroughPrefernce:IWalkthroughPreference
{
    private IPreferences _preferences;

    public WalkthroughPrefernce(IPreferences preferences)
	{
        _preferences = preferences;
    }

    /// <summary>
    /// Unlike the other flags this defaults to false, and Reset and Set never touch it; only its
    /// setter and BeginAppTour write it.
    /// </summary>
    public bool AppTourCoachMarkEnabled
    {
        get { return _preferences.Get("AppTourCoachMarkEnabled", false); }
        set { _preferences.Set("AppTourCoachMarkEnabled", value); }
    }

    /// <summary>
    /// The stored key differs from the property name, so Reset and Set refer to it by key; the same
    /// holds for SewnetHomeWalkthrough below.
    /// </summary>
    public bool SewnetMyMachineWalkthroug
    {
        get { return _preferences.Get("ZalvavikMyMachineWalkthroug", true); }
        set { _preferences.Set("ZalvavikMyMachineWalkthroug", value); }
    }
    /// <summary>
    /// Explicit interface members like this one can only be reached through an
    /// IWalkthroughPreference reference, not through a WalkthroughPrefernce variable.
    /// </summary>
    bool IWalkthroughPreference.AddMachineWalkthrough
    {
        get { return _preferences.Get("AddMachineWalkthrough", true); }
        set { _preferences.Set("AddMachineWalkthrough", value); }
    }

	bool IWalkthroughPreference.AddMachineButtonWalkthrough
	{
        get { return _preferences.Get("AddMachineButtonWalkthrough", true); }
        set { _preferences.Set("AddMachineButtonWalkthrough", value); }
    }

    bool IWalkthroughPreference.MyMachineWalkthrough
	{
        get { return _preferences.Get("MyMachineWalkthrough", true); }
        set { _preferences.Set("MyMachineWalkthrough", value); }
    }
    
    bool IWalkthroughPreference.SewnetHomeWalkthrough
	{
        get { return _preferences.Get("ZalvavikHomeWalkthrough", true); }
        set { _preferences.Set("ZalvavikHomeWalkthrough", value); }
    }

    bool IWalkthroughPreference.LearningCenterWalkthrough
    {
        get { return _preferences.Get("LearningCenterWalkthrough", true); }
        set { _preferences.Set("LearningCenterWalkthrough", value); }
    }

    bool IWalkthroughPreference.SewingWalkthrough
    {
        get { return _preferences.Get("SewingWalkthrough", true); }
        set { _preferences.Set("SewingWalkthrough", value); }
    }

    bool IWalkthroughPreference.SewingSettingsWalkthrough
    {
        get { return _preferences.Get("SewingSettingsWalkthrough", true); }
        set { _preferences.Set("SewingSettingsWalkthrough", value); }
    }
    public bool TipsAndTricksWalkthrough
    {
        get { return _preferences.Get("TipsAndTricksWalkthrough", true); }
        set { _preferences.Set("TipsAndTricksWalkthrough", value); }
    }
    public bool NewUserWalkthrough
    {
        get { return _preferences.Get("NewUserWalkthrough", true); }
        set { _preferences.Set("NewUserWalkthrough", value); }
    }

    /// <summary>
    /// Writes false to ten keys: every flag except AppTourCoachMarkEnabled and the two crafting
    /// flags, which keep their current values.
    /// </summary>
    public void Reset()
    {
        _preferences.Set("AddMachineWalkthrough", false);
        _preferences.Set("AddMachineButtonWalkthrough", false);
        _preferences.Set("MyMachineWalkthrough", false);
        _preferences.Set("ZalvavikHomeWalkthrough", false);
        _preferences.Set("ZalvavikMyMachineWalkthroug", false);
        _preferences.Set("TipsAndTricksWalkthrough", false);
        _preferences.Set("NewUserWalkthrough", false);
        _preferences.Set("LearningCenterWalkthrough", false);
        _preferences.Set("SewingWalkthrough", false);
        _preferences.Set("SewingSettingsWalkthrough", false);
    }

    /// <summary>
    /// Mirror of Reset over the same ten keys, writing true. The two key lists must stay in step,
    /// or a walkthrough is left out of one of them.
    /// </summary>
    public void Set()
    {
        _preferences.Set("AddMachineWalkthrough", true);
        _preferences.Set("AddMachineButtonWalkthrough", true);
        _preferences.Set("MyMachineWalkthrough", true);
        _preferences.Set("ZalvavikHomeWalkthrough", true);
        _preferences.Set("ZalvavikMyMachineWalkthroug", true);
        _preferences.Set("TipsAndTricksWalkthrough", true);
        _preferences.Set("NewUserWalkthrough", true);
        _preferences.Set("LearningCenterWalkthrough", true);
        _preferences.Set("SewingWalkthrough", true);
        _preferences.Set("SewingSettingsWalkthrough", true);
    }

    /// <summary>
    /// The two steps write different keys, so their order does not change the result.
    /// </summary>
    public void BeginAppTour()
    {

        _preferences.Set("AppTourCoachMarkEnabled", false);
        Reset();
    }

    public bool CraftingHomeWalkthrough
    {
        get { return _preferences.Get("CraftingHomeWalkthrough", true); }
        set { _preferences.Set("CraftingHomeWalkthrough", value); }
    }

    public bool CraftingCanvasWalkthrough
    {
        get { return _preferences.Get("CraftingCanvasWalkthrough", true); }
        set { _preferences.Set("CraftingCanvasWalkthrough", value); }
    }

    /// <summary>
    /// The crafting flags are outside Reset and Set, so this method and ResetCraftingWalkthroughs
    /// are the only methods that write both at once.
    /// </summary>
    public void SetCraftingWalkthroughs()
    {
        _preferences.Set("CraftingHomeWalkthrough", true);
        _preferences.Set("CraftingCanvasWalkthrough", true);
    }

    public void ResetCraftingWalkthroughs()
    {
        _preferences.Set("CraftingHomeWalkthrough", false);
        _preferences.Set("CraftingCanvasWalkthrough", false);
    }
}
