/*
 * Kinds of multi-element selection state, with None as the zero default.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum MultipleSelectionStateEnum
{
    None,
    Multiple,
    Group,
    Attached
}
