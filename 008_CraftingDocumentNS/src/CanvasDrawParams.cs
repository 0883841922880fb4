using SkiaSharp;


namespace CraftingDocumentNS
{
}
