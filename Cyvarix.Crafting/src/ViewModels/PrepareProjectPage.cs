/*
 * Two project-preparation pages: Mat, the zero default, and MaterialType.
 */
namespace Cyvarix.Crafting.ViewModels
{
    public enum PrepareProjectPage
    {
        Mat,
        MaterialType
    }
}
