/*
 * Holds one selectable material entry: the key, display text, selection flag and active flag are
 * observable properties that raise change notifications, while the cut, engrave and deboss force
 * and speed settings, ranges and capability strings are plain fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.Views.PrepareProject;

public class CraftingMaterialItem : ObservableObject
{
    private string? _key;
    private string? _text;
    private bool _isSelected;
    private bool _isActive;

    // Unified cut/engrave/deboss parameter fields
    public string? BladeKey;
    /// <summary>
    /// These are plain public fields, so assigning them raises no PropertyChanged and bindings to
    /// them will not refresh.
    /// </summary>
    public int CutForce;
    public int CutSpeed;
    public int DebossForce;
    public int DebossSpeed;
    public int EngraveForce;
    public int EngraveSpeed;
    public string? CutReverse;
    public int DefaultSpeed;
    public int MinSpeed;
    public int MaxSpeed;
    public int MinForce;
    public int MaxForce;
    public int DebossMinForce;
    public int DebossMaxForce;
    public int DebossMinSpeed;
    public int DebossMaxSpeed;
    public int EngraveMinForce;
    public int EngraveMaxForce;

    // Material capabilities (e.g. AllowCut="1", AllowEngrave="1", AllowDeboss="1")
    public string? AllowCut;
    public string? AllowEngrave;
    public string? AllowDeboss;
    public int CutForceMatless;
    public string? FamilyKey;
    public string? SettingId;
    public string? SelectedTool;

    public string? Key
    {
        get => _key;
        // SetProperty stores the value and raises PropertyChanged only when it differs from the
        // current one, so reassigning the same key notifies nothing.
        set => SetProperty(ref _key, value);
    }

    public string? Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        // Nothing in this class links IsSelected to IsActive; each changes independently.
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }
}
