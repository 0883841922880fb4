/*
 * Names the two dimensions of a size, width and height.
 */
namespace EmbroideryApp
{
  public enum WH
  {
    width, height,
  }
}
