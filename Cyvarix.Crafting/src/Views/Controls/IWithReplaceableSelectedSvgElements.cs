/*
 * Internal contract letting a control swap its current selection for the given document elements.
 */
using CraftingDocumentNS;
using System.Collections.Generic;

namespace Cyvarix.Crafting.Views.Controls;

internal interface IWithReplaceableSelectedSvgElements
{
    void ReplaceSelection(IEnumerable<ICraftingDocumentElement> elems);
}
