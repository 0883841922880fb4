/*
 * Enumerates three quilt area item kinds: Block, Sashing and Border.
 */
namespace quasaBex.Quilting.Models.Quilt
{
    public enum QuiltAreaItemType
    {
        Block,
        Sashing,
        Border,
    }
}
