using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.Models;

/// <summary>
/// One language of the language preference list: its shown name and its code ("en", "de", ...).
/// </summary>
public partial class PreferredLanguageList : ObservableObject
{
    public PreferredLanguageList(string name, string code)
    {
        Name = name;
        Code = code;
    }

    public string Name { get; }
    public string Code { get; }
    public bool IsCodeVisible { get; set; } = true;
    [ObservableProperty] bool isSelected;
}
