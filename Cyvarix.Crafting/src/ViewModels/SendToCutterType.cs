/*
 * Cut job variants; normal, reversed and print each have a no_mat counterpart.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum SendToCutterType
{
    normal,
    reversed,
    print,
    no_mat_normal,
    no_mat_reversed,
    no_mat_print,
}
