/*
 * Names the three brands that library model code can refer to as enum values.
 */
namespace Cyvarix.Crafting.Models.Library;

public enum Brand
{
    Singer,
    PFAFF,
    HV
}
