/*
 * PDF page selection modes, where All is zero and therefore the default.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum SelectedInsertPDFEnum
{
    All,
    CurrentPage,
    From,
    To,
    Range
}
