/*
 * Status paired with CollectMachineInfo results: ok, or the machine could not be reached.
 */
namespace Cyvarix.Crafting.Services;

public enum CraftingMachinesInfoStatus
{
    ok,
    errorCannotConnect
}
