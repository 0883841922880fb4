/*
 * Lets the current selection be replaced with a given set of crafting document elements.
 */
using System.Collections.Generic;
using CraftingDocumentNS;

namespace EmbroideryApp.Views.Controls
{
    internal interface IWithReplaceableSelectedSvgElements
    {
        void ReplaceSelection(IEnumerable<ICraftingDocumentElement> elems);
    }
}
