/*
 * Marks every element in Elements that implements ICraftingElementProtectable as protected; other
 * elements stay unchanged.
 */
namespace CraftingDocumentNS;

public partial class CraftingDocument : ICraftingDocument
{
    public void SetAllElementsProtected()
    {
        var protectableElements = this.Elements
            .Where(x => x is ICraftingElementProtectable)
            .Select(x => x as ICraftingElementProtectable);

        foreach (var protectableElement in protectableElements)
        {
            protectableElement.IsProtected = true;
        }
    }
}
