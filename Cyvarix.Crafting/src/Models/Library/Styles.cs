/*
 * Defines the style values for library items; FreeForm is the only member.
 */
namespace Cyvarix.Crafting.Models.Library;

public enum Styles
{
    FreeForm
}
