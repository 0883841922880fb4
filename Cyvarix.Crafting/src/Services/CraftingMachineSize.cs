/*
 * Machine size choices, with unknown as the default zero value. The leading underscores let the
 * names begin with digits.
 */
namespace Cyvarix.Crafting.Services;

public enum CraftingMachineSize
{
    unknown,
    _12inch,
    _24inch,
    _c16inch,
    _c24inch
}
