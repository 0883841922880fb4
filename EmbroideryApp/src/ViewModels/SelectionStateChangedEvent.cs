/*
 * Enumerations for how several selected items relate to each other and how a selection is
 * multiplied.
 */
using quasaBex.App.Shared.Samples.DesignMonitoring;

namespace EmbroideryApp.ViewModels;

public enum MultipleSelectionStateEnum
{
    None,
    Multiple,
    Group,
    Attached
}

public enum MultiplySelectionEnum
{
    None,
    Horizontal,
    Vertical,
    Tiles,
    FillMat
}
