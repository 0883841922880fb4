/*
 * Internal width and height pair for a new project, in millimetres.
 */
namespace Cyvarix.Crafting.ViewModels
{
    internal struct NewProjectSize
    {
        public float WidthInMm;
        public float HeightInMm;
    }
}
