using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.App.Shared.Models;

/// <summary>
/// An entry of TabView, CustomDropDown and DropDownPopupView.
/// </summary>
public partial class OptionItem : ObservableObject
{
    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private ImageSource _icon;

    [ObservableProperty]
    private bool _isSelected;
}
