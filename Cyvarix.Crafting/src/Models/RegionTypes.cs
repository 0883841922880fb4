/*
 * Distinguishes the US and CA regions, with Other covering every remaining region.
 */
namespace Cyvarix.Crafting.Models
{
    public enum RegionTypes
    {
        US,
        CA,
        Other
    }
}
