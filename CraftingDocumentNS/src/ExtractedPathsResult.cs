/*
 * Holds the outcome of extracting paths: a status plus optional lists of elements to remove, new
 * paths and fill/stroke pairs. FromStatus builds a status-only result and leaves every list null.
 */
using CraftingDocumentNS;
namespace CraftingDocumentNS
{
    public class ExtractedPathsResult
    {

        public static ExtractedPathsResult FromStatus(ExtractPathsStatus e)
        {
            return new ExtractedPathsResult { Status = e };
        }

        public ExtractPathsStatus Status { get; set; }
        public List<ICraftingDocumentElement>? ElementsToBeRemoved { get; set; }
        public List<ICraftingDocumentElement>? NewPaths { get; set; }
        public List<(CraftingDocumentRGB? fillrgb, float? stroke)>? PathStrokes { get; set; }

    }
    
}
