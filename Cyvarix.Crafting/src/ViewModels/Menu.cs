namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// The desktop top menu: the second value of an "EnableTopMenu" message says which menu to build (1 = logged in, as the
/// canvas sends).
/// </summary>
public static class Menu
{
    public enum LogoutType
    {
        NotLoggedIn = 0,
        LoggedIn = 1
    }
}
