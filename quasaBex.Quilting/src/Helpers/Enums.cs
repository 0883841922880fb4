/*
 * Declares enums naming quilt property categories, plus two tabs with fixed values zero and one.
 */
namespace quasaBex.Quilting.Helpers
{
    public enum QuiltPropertyOptions
    {
        Quilt,
        Block,
        Output,
        SubQuilt,
        Fabric,
        Layers,
        Design,
        ViewOptions,
        None,
    }

    public enum Tabs
    {
        FromQuilt = 0,
        FromBlock = 1,
    }

}
