/*
 * Names three viewport size classes, ordered Compact, Medium, Extended (0 to 2).
 */
namespace quasaBex.App.Shared.Utility;

public enum ViewportSize
{
    Compact,
    Medium,
    Extended
}
