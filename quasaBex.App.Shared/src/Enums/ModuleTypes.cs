/*
 * Names the module whose help content the quick-help popup loads.
 */
namespace quasaBex.App.Shared.Enums;

public enum ModuleTypes
{
    Quilting,
    Crafting
}
