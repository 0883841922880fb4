/*
 * Lists the custom cursor kinds; their values run 0 to 7 in order.
 */
namespace quasaBex.App.Shared.Enums
{
  public enum CustomCursorIcon
  {
    Default,
    Pan,
    Help,
    ZoomToRectangle,
    BoxSelect,
    MultiSelect,
    Hand,
    LinkSelect
  }
}
