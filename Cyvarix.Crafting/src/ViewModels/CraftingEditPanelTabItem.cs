/*
 * Describes one tab of the crafting edit panel for data binding. IsChecked, Tab and
 * MultipleOrGroupHelpId raise change notifications through the inherited SetProperty. Heading and
 * the Can* flags are plain properties, so changing them later raises no notification.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;

namespace Cyvarix.Crafting.ViewModels;

public class CraftingEditPanelTabItem : ToolbarItems
{
    private bool _isChecked;

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    private CraftingEditPanelTabType _tab;

    public CraftingEditPanelTabType Tab
    {
        get => _tab;
        set => SetProperty(ref _tab, value);
    }

    public string? Heading { get; set; } = null;
    public bool IsGroupTab { get; set; } = false;
    public bool CanGroup { get; set; } = false;
    public bool CanUngroup { get; set; } = false;
    public bool CanAttach { get; set; } = false;
    public bool CanDetach { get; set; } = false;
    public bool CanAddBorder { get; set; } = false;

    /// <summary>
    /// An empty or whitespace Heading falls back to the lettering id. A Heading of "Shapes" gives
    /// automation_id_Shapes.
    /// </summary>
    public string AutomationId =>
        !string.IsNullOrWhiteSpace(Heading) ? $"automation_id_{Heading}" : "automation_id_lettering";

    HelpView.ID _helpId;

    public HelpView.ID MultipleOrGroupHelpId
    {
        get => _helpId;
        set => SetProperty(ref _helpId, value);
    }
}
