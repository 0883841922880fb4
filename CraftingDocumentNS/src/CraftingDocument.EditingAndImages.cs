/*
 * Handles the editing side of a crafting document: adding groups, selection and multiply flags,
 * inserting, copying, pasting, duplicating, deleting, hiding and locking elements, opening
 * encrypted files, and reading or setting properties of selected image elements. Insert and
 * InsertBorder clone _rootElement, let an InsertImpl overload add translated and group-wrapped
 * clones to that copy, then swap the copy in as the new root. Most commands act on SelectedObjects
 * or TopMostSelectedElements, and those that reshape the tree, plus Hide and ShowAll, finish with
 * VerifyParents and CleanupEmptyGroups. Guide conversion relies on SetSelectedImageElementsType
 * storing the requested usage in designType before ConvertSelectedImageElementsToGuide reads it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using System.Drawing;
using System.Text.RegularExpressions;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument : ICraftingDocument
    {
        /// <summary>
        /// Creates an empty group and adds it under the named group, or directly under the root
        /// when addToNamedGroup is null.
        /// </summary>
        public void AddGroup(string addToNamedGroup, string nameOfNewGroup, CraftingMatrix transform)
        {
            var newGroup = new GroupElement();

            // The transform is only applied when a name is given; with a null name the group keeps
            // its default transform even if a transform was passed.
            if (nameOfNewGroup != null)
            {
                newGroup.Name = nameOfNewGroup;
                if (transform != null)
                {
                    newGroup.Transform = transform;
                }
            }

            if (addToNamedGroup != null)
            {
                // When several elements share the name, the last one in enumeration order wins.
                ICraftingDocumentElement groupToAdd = Enumerate.Where(
                    x =>
                        x != null && x.Name?.Equals(addToNamedGroup) == true).LastOrDefault();
                // The group must be able to hold children. If the last match is a leaf, this
                // throws even when an earlier element with that name could hold children.
                if (groupToAdd != null && groupToAdd is ICraftingDocumentElementWithChildren nodeToAdd) 
                    { nodeToAdd.GetChildList().Add(newGroup); }
                else 
                    {
                      throw new IndexOutOfRangeException("Couldn't find group with name=" + addToNamedGroup);
                }
            }
            else
            {
                _rootElement.GetChildList().Add(newGroup);
            }
        }

        /// <summary>
        /// Sets the selection to the leaf nodes of svgElement. With multiple selection it toggles
        /// them instead: unselected leaves are added, and only if every leaf was already selected
        /// are they all removed. A null element clears the whole selection.
        /// </summary>
        public bool SetSelectedElement(ICraftingDocumentElement svgElement, bool isMultipleSelection)
        {
            var initialSelectedIndexSet = Enumerate.Select((x, ix) => (x, ix)).Where(stuff => stuff.x.IsSelected).Select(stuff => stuff.ix);

            // A single selection or a null element starts from a clean slate, so nothing selected
            // earlier survives.
            if (svgElement == null || !isMultipleSelection)
            {
                foreach (var ecde in this.Enumerate)
                {
                    ecde.IsSelected = false;
                }
            }

            if (svgElement != null)
            {
                var svgLeafNodeElements = svgElement.GetLeafNodes();
                if (!isMultipleSelection)
                {
                    foreach (var ecde in svgLeafNodeElements)
                    {
                        ecde.IsSelected = true;
                    }
                }
                else
                {
                    // Example: leaves L1 and L2 with only L1 selected. L2 is missing, so the flag
                    // drops to false, L2 is selected and nothing is cleared. With both already
                    // selected the flag stays true and both are deselected.
                    bool anyAlreadySelected = true;
                    foreach (var ecde in svgLeafNodeElements)
                    {
                        if (!SelectedObjects.Contains(ecde))
                        {
                            anyAlreadySelected = false;
                            ecde.IsSelected = true;
                        }
                    }
                    if (anyAlreadySelected)
                    {
                        foreach (var ecde in svgLeafNodeElements)
                        {
                            ecde.IsSelected = false;
                        }
                    }
                }
            }

            var finalSelectedIndexSet = Enumerate.Select((x, ix) => (x, ix)).Where(stuff => stuff.x.IsSelected).Select(stuff => stuff.ix);
            bool changed = !initialSelectedIndexSet.Equals(finalSelectedIndexSet);

            return changed;
        }

        /// <summary>
        /// Resets the multiply flag on every element so that a later marking starts from none.
        /// </summary>
        public void ClearElementsForMultiply()
        {
            foreach (var ecde in Elements)
            {
                ecde.ForMultiply = false;
            }
        }

        /// <summary>
        /// Clears every flag first, so after the call exactly the selected elements are marked.
        /// Always returns true.
        /// </summary>
        public bool SetSelectedForMultiply()
        {
            ClearElementsForMultiply();

            var svgElements = this.Elements.Where(x => x.IsSelected == true);
            foreach (var ecde in svgElements)
            {
                ecde.ForMultiply = true;
            }

            return true;
        }

        /// <summary>
        /// Works on a clone of the root and only replaces _rootElement after InsertImpl returns, so
        /// the insertion is applied to the document in a single assignment.
        /// </summary>
        public void Insert(IEnumerable<ICraftingDocumentElement> elements, (float, float)? sourceCentre)
        {
            var newRootElement = (RootElement)_rootElement.Clone();
            // With multiply enabled, the new root and the incoming source elements are flagged
            // before they are cloned inside InsertImpl.
            if (MultiplyProperties.MultiplyEnabled)
            {
                newRootElement.ForMultiply = true;
                foreach (var ecde in elements)
                {
                    ecde.ForMultiply = true;
                }
            }
            InsertImpl(elements, sourceCentre, positionElementsAsSource: false, newRootElement);
            _rootElement = newRootElement;
        }

        /// <summary>
        /// Reports the split-finished flag held by this document.
        /// </summary>
        bool ICraftingDocument.IsSplitFinished()
        {
            return isSplitFinished;
        }

        /// <summary>
        /// Same flow as Insert, but uses the positional overload of InsertImpl. Nothing is added
        /// when indexToPutAt is null.
        /// </summary>
        public void InsertBorder(IEnumerable<ICraftingDocumentElement> elements, (float, float)? sourceCentre, int? indexToPutAt)
        {
            var newRootElement = (RootElement)_rootElement.Clone();
            if (MultiplyProperties.MultiplyEnabled)
            {
                newRootElement.ForMultiply = true;
                foreach (var ecde in elements)
                {
                    ecde.ForMultiply = true;
                }
            }
            InsertImpl(elements, sourceCentre, positionElementsAsSource: false, newRootElement, indexToPutAt);
            _rootElement = newRootElement;
        }


        /// <summary>
        /// Adds clones of the elements to newRootElement so that sourceCentre lands on the page
        /// centre, wraps each clone in a new group and selects the result. Returns the group that
        /// was added, or the last one added when several elements are inserted.
        /// </summary>
        private ICraftingDocumentElement InsertImpl(IEnumerable<ICraftingDocumentElement> elements, (float, float)? sourceCentre, bool positionElementsAsSource, RootElement newRootElement)
        {
            // Without an explicit centre, the middle of the elements' combined transformed bounds
            // is used. When no bounds can be computed, (0, 0) is used.
            if (sourceCentre == null)
            {
                sourceCentre = (0f, 0f);
                var bounds = elements.CalculateTotalTransformedBounds();
                if (bounds.HasValue)
                {
                    sourceCentre = (bounds.Value.MidX, bounds.Value.MidY);
                }
            }

            // Several elements go in one by one around their common centre, each after the one
            // before, and all of them end up selected.
            var several = elements.ToList();
            if (several.Count > 1)
            {
                // Each recursive call gets the same sourceCentre, so the elements keep their
                // positions relative to each other after the shift.
                var inserted = several.Select(e => InsertImpl(new[] { e }, sourceCentre, positionElementsAsSource, newRootElement)).ToList();
                var leaves = inserted.SelectMany(x => x.Enumerate().Where(y => y.IsLeafNode())).ToHashSet();
                foreach (var swObj in newRootElement.Enumerate())
                    swObj.IsSelected = leaves.Contains(swObj);
                return inserted.Last();
            }

            var widthNew = WidthInMm;
            var heightNew = HeightInMm;

            IEnumerable<ICraftingDocumentElement> clonedAndTranslated;
            {
                float offX = 0, offY = 0;
                if (!positionElementsAsSource)
                {
                    // The offset moves sourceCentre onto the page centre. Example: a 200 by 100 mm
                    // page with source centre (30, 40) gives an offset of (70, 10). Paste passes
                    // the page centre itself, so the offset is (0, 0) and no translation is made.
                    offX = widthNew / 2 - sourceCentre.Value.Item1;
                    offY = heightNew / 2 - sourceCentre.Value.Item2;
                }

                // This Select is lazy, so cloning and translating only happen when
                // insertedElements is enumerated below.
                clonedAndTranslated = elements.Select(x =>
                {
                    ICraftingDocumentElement clone = (ICraftingDocumentElement)x.Clone();
                    if (offX != 0 || offY != 0)
                    {
                        clone.TranslateElement(offX, offY);
                    }
                    return clone;
                });
            }

            HashSet<ICraftingDocumentElement> leafNodesOfInserted = new HashSet<ICraftingDocumentElement>();

            var insertedElements = clonedAndTranslated.Select(x =>
            {
                // The wrapper group takes over the clone's name and transform. The clone is then
                // reset to identity and no name, so its drawn position is unchanged and the group
                // carries the placement.
                var svgGroup = new GroupElement()
                {
                    Name = x.Name,
                    Transform = x.Transform,
                };
                x.Transform = CraftingMatrix.CreateIdentity();
                x.Name = null;
                svgGroup.Parent = newRootElement;
                x.Parent = svgGroup;
                svgGroup.GetChildList().Add(x);

                return (ICraftingDocumentElement)svgGroup;
            });

            // Clears the existing selection before the new element is placed and selected.
            SetSelectedElement(null, false);
            // A single element is left here: it is cloned, wrapped and added.
            var insertedElement = insertedElements.First();
            newRootElement.GetChildList().Add(insertedElement);

            // Need to figure out where we inserted it. And move it to top

            int lastSelectedIx = FindSelectedElementIndex(newRootElement.GetChildList(), inverse: true);
            // The new element sits at the end of the root's children. It is moved only when some
            // other top-level child holds a selection.
            int insertedIx = newRootElement.GetChildList().Count() - 1;
            if (lastSelectedIx >= 0 && newRootElement.GetChildList().Count() > 1 && lastSelectedIx != insertedIx)
            {
                // Here we insert right after 'lastSelectedIx', and remove the element we just added.
                var lst = newRootElement.GetChildList();
                // Example: children [A, B, C] with B selected give lastSelectedIx 1. The new
                // element at index 3 is removed and inserted at index 2, giving [A, B, new, C].
                var newly = newRootElement.Children.ElementAt(insertedIx);
                lst.RemoveAt(insertedIx);
                var moveToAfterThis = lastSelectedIx + 1;
                lst.Insert(moveToAfterThis, newly);

                // Deselects every top-level child and all of its descendants, so only the moved
                // element ends up selected.
                lst.ForEach(x => x.IsSelected = false);
                lst.ForEach(x => x.Enumerate().ToList().ForEach(y => y.IsSelected = false));
                // For a group, every element its Enumerate yields is selected, not only the
                // leaves.
                if (newly.ElementType() == CraftingElementType.group)
                {
                    newly.Enumerate().ToList().ForEach(x => x.IsSelected = true);
                }
                else
                {
                    newly.IsSelected = true;
                }
            }
            else
            {
                // Otherwise the element stays at the end, and only its leaf nodes are selected
                // while everything else in the new root is deselected.
                foreach (var leaf in insertedElement.Enumerate().Where(x => x.IsLeafNode()))
                {
                    leafNodesOfInserted.Add(leaf);
                }

                // Leaf nodes of the newly inserted element to become selected, all others are deselected
                foreach (var swObj in newRootElement.Enumerate())
                {
                    swObj.IsSelected = leafNodesOfInserted.Contains(swObj);
                }
            }
            return insertedElement;
        }

        /// <summary>
        /// Positional variant used by InsertBorder. It clones, translates and wraps each element
        /// the same way, but keeps their order, inserts all of them at indexToPutAt and does not
        /// change the selection afterwards.
        /// </summary>
        private void InsertImpl(IEnumerable<ICraftingDocumentElement> elements, (float, float)? sourceCentre, bool positionElementsAsSource, RootElement newRootElement, int? indexToPutAt)
        {
            if (sourceCentre == null)
            {
                sourceCentre = (0f, 0f);
                var bounds = elements.CalculateTotalTransformedBounds();
                if (bounds.HasValue)
                {
                    sourceCentre = (bounds.Value.MidX, bounds.Value.MidY);
                }
            }

            var widthNew = WidthInMm;
            var heightNew = HeightInMm;

            IEnumerable<ICraftingDocumentElement> clonedAndTranslated;
            {
                float offX = 0, offY = 0;
                if (!positionElementsAsSource)
                {
                    offX = widthNew / 2 - sourceCentre.Value.Item1;
                    offY = heightNew / 2 - sourceCentre.Value.Item2;
                }

                clonedAndTranslated = elements.Select(x =>
                {
                    ICraftingDocumentElement clone = (ICraftingDocumentElement)x.Clone();
                    if (offX != 0 || offY != 0)
                    {
                        clone.TranslateElement(offX, offY);
                    }
                    return clone;
                });
            }

            var insertedElements = clonedAndTranslated.Select(x =>
            {
                var svgGroup = new GroupElement()
                {
                    Name = x.Name,
                    Transform = x.Transform,
                };
                x.Transform = CraftingMatrix.CreateIdentity();
                x.Name = null;
                svgGroup.Parent = newRootElement;
                x.Parent = svgGroup;
                svgGroup.GetChildList().Add(x);

                return (ICraftingDocumentElement)svgGroup;
            });

            SetSelectedElement(null, false);
            // ToList forces the lazy clone, translate and wrap chain once for all elements.
            var insertedElement = insertedElements.ToList();

            // Without an index the wrapped clones are built but never attached to the root.
            if (indexToPutAt.HasValue)
            {
                newRootElement.GetChildList().InsertRange(indexToPutAt.Value, insertedElement);
            }
        }



        /// <summary>
        /// Finds the index of the first element that considered "selected",
        /// allows you to specify "inverse" meaning it searches starting at the end:
        /// So basically searches in reverse: this functionality is required, to look
        /// at last selected item instead of first selected items (ie. of the total list of Children).
        /// 
        /// Note: we're looking for the first element in the list that either: is selected directly, or has a _child_ "group" who is selected, OR has a child-group
        /// with at least one child in the child-group selected.
        /// </summary>
        /// <param name="inverse"></param>
        public int FindSelectedElementIndex(IEnumerable<ICraftingDocumentElement> craftingDocumentElements, bool inverse)
        {
            // Reverses the list, searches from its start, then maps the hit back. Example: with 4
            // elements, a hit at reversed index 0 returns 4 - 1 - 0 = 3.
            if (inverse)
            {
                var reversedCraftingDocumentElements = craftingDocumentElements.Reverse().ToList();
                var reverseIndex = FindSelectedElementIndexHelper(reversedCraftingDocumentElements);
                return reverseIndex == -1 ? -1 : reversedCraftingDocumentElements.Count() - 1 - reverseIndex;
            }
            else
            {
                return FindSelectedElementIndexHelper(craftingDocumentElements);
            }
        }

        /// <summary>
        /// Helper for FindSelectedElementIndex:
        /// Note: we're looking for the first element in the list that either: is selected directly, or has a _child_ "group" who is selected, OR has a child-group
        /// with at least one child in the child-group selected.
        /// </summary>
        /// <param name="craftingDocumentElements"></param>
        /// <returns></returns>
        private int FindSelectedElementIndexHelper(IEnumerable<ICraftingDocumentElement> craftingDocumentElements)
        {
            // Returns the index of the first entry that counts as selected, or -1 when there is
            // none.
            for (int i = 0; i < craftingDocumentElements.Count(); ++i)
            {
                var child = craftingDocumentElements.ElementAt(i);
                // A group's own flag is not checked. It counts only through its children or
                // grandchildren, and deeper descendants are not looked at.
                if (child.ElementType() == CraftingElementType.group)
                {
                    if (child.Children.Any(x => x.IsSelected))
                    {
                        return i;
                    }
                    if (child.Children.Any(x => x.Children.Any(y => y.IsSelected)))
                    {
                        return i;
                    }
                }
                else
                {
                    if (child.IsSelected)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Reads an encrypted file: initializes eccm from the stream, gets the key id and the
        /// encrypted bytes, decrypts them, then loads the plain bytes through OpenCCM. The first
        /// step that does not return ok ends the method with that error.
        /// </summary>
        async Task<ECCMError> ICraftingDocument.OpenECCM(System.IO.Stream stream, IECCM eccm)
        {
            //  comment: there's room for optimization here but it's not necessary, since any time someone makes craftingDocument, it's going to be quite small

            System.Diagnostics.Debug.WriteLine($"OpenMSEWC()");
            ECCMError error = eccm.InitializeFromStream(stream);
            if (error != ECCMError.ok)
            {
                return error;
            }

            // Extract encryption key id
            string id;
            (id, error) = eccm.ExtractEncryptionKeyId();
            if (error != ECCMError.ok)
            {
                return error;
            }

            // Extract encrypted data (note it is actually stored base64, so we need to convert that back to actual bytes)
            byte[] bytes;
            (bytes, error) = eccm.ExtractEncryptedBytes();
            if (error != ECCMError.ok)
            {
                return error;
            }

            // Decrypt bytes
            byte[] bytesDec;
            (bytesDec, error) = await eccm.DecryptBytes(bytes, id);
            if (error != ECCMError.ok)
            {
                return error;
            }

            try
            {
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    memoryStream.Write(bytesDec, 0, (int)bytesDec.Length);
                    // The stream is rewound so that OpenCCM reads from the first decrypted byte.
                    memoryStream.Position = 0;

                    OpenCCM(memoryStream);
                }
            }
            catch
            {
                // Any exception while loading the decrypted content is reported as a corrupted
                // file.
                return ECCMError.fileIsCorrupted;
            }

            return ECCMError.ok;
        }


        #region local utility methods (cut, copy, paste, duplicate, delete, selection)

        /// <summary>
        /// Turns this document into its own copy payload. Every unselected leaf is removed from it,
        /// protected elements are encrypted, and groups left empty are dropped. Returns false when
        /// nothing is selected, leaving the document untouched.
        /// </summary>
        public bool Copy(ICraftingEncryptionHelper encryptionHelper)
        {
            if (SelectedObjects.Count() == 0)
                return false;

            // Reverse buffers the whole filtered sequence before the first deletion, so removing
            // elements does not disturb the enumeration.
            foreach (var x in Elements.Where(x => x is ICraftingElementLeaf).Where(x => !x.IsSelected).Reverse())
            {
                DeleteElement(x);
            }

            EncryptProtectedElements(encryptionHelper);
            RootElement.VerifyParents();
            CleanupEmptyGroups();

            return true;
        }

        /// <summary>
        /// Loads the text into a new document, decrypts its protected elements and inserts its
        /// top-level children centred on this page. The failure codes are checked in order:
        /// opening, then empty content, then decryption.
        /// </summary>
        public PasteResult Paste(string craftingDocument, ICraftingEncryptionHelper encryptionHelper)
        {
            var newCraftingDocument = Create();

            bool opened = false;
            // Any exception while parsing is turned into error_opening.
            try
            {
                newCraftingDocument.OpenCCM(craftingDocument);
                opened = true;
            }
            catch
            {
            }

            if (!opened)
            {
                return PasteResult.error_opening;
            }
            if (!newCraftingDocument.RootElement.Children.Any())
            {
                return PasteResult.error_no_elements;
            }

            if (!newCraftingDocument.DecryptProtectedElements(encryptionHelper))
            {
                return PasteResult.error_decrypting;
            }

            var w = WidthInMm;
            var h = HeightInMm;

            // The page centre is passed as the source centre, so the pasted elements keep their
            // coordinates (offset (0, 0)).
            Insert(newCraftingDocument.RootElement.Children, (w / 2, h / 2));
            // More than one top-level child in the pasted document is reported as a group paste.
            return newCraftingDocument.RootElement.Children.Count() > 1 ? PasteResult.successGroup : PasteResult.successOneElement;
        }

        /// <summary>
        /// Removes the element from its parent's child list. Returns false, without changes, when
        /// the parent cannot hold children or is null.
        /// </summary>
        private bool DeleteElement(ICraftingDocumentElement elementToRemove)
        {
            if (!(elementToRemove.Parent is ICraftingDocumentElementWithChildren parent))
            {
                return false;
            }
            parent.GetChildList().Remove(elementToRemove);
            return true;
        }

        /// <summary>
        /// Deletes the top-most selected elements and tidies the tree only when at least one was
        /// removed. Returns whether anything was removed.
        /// </summary>
        public bool Delete()
        {
            bool refresh = false;
            var iter = this.TopMostSelectedElements();

            if (iter.Count() == 0)
                return refresh;

            // Reverse buffers the selection before deletion starts, so removals do not affect the
            // sequence being walked.
            foreach (var x in iter.Reverse())
            {
                if (DeleteElement(x))
                {
                    refresh = true;
                }
            }

            if (refresh)
            {
                RootElement.VerifyParents();
                CleanupEmptyGroups();
            }

            return refresh;
        }

        /// <summary>
        /// Clones each top-most selected element into a temporary group and deselects the
        /// originals. The clones are then inserted next to the last selected element, or next to
        /// its enclosing group, each shifted by (5, 5).
        /// </summary>
        public bool Duplicate()
        {
            ICraftingDocumentElement CloneFn(ICraftingDocumentElement src)
            {
                return (ICraftingDocumentElement)src.Clone();
            }

            bool refresh = false;
            var selectedObjectsTopMost = this.TopMostSelectedElements();
            if (selectedObjectsTopMost.Count() == 0)
                return false;

            var clipboardElement = new GroupElement();
            // copy to clipboard

            foreach (var x in selectedObjectsTopMost)
            {
                // Each clone gets the original's total matrix as its own transform, so it no
                // longer depends on the original's ancestors.
                var totalMatrix = x.GetTotalMatrix();
                var clone = CloneFn(x);
                clone.Transform = CraftingMatrix.FromSKMatrix(totalMatrix);
                clone.Parent = clipboardElement;
                clipboardElement.GetChildList().Add(clone);
                refresh = true;
            }

            if (!refresh)
            {
                return false;
            }

            foreach (var x in selectedObjectsTopMost.Reverse())
            {
                foreach (var leafSel in x.GetLeafNodes())
                {
                    leafSel.IsSelected = false;
                }
            }

            // The anchor is the last top-most selected element. For a multi-selection, or when the
            // anchor sits inside a group, it moves up one level, unless the parent has no parent
            // of its own, so the copies land beside that group.
            var firstToCloneFrom = selectedObjectsTopMost.Last();
            var parentFrom = firstToCloneFrom.Parent;
            if (selectedObjectsTopMost.Count() > 1 || parentFrom is GroupElement)
            {
                if (parentFrom.Parent != null)
                {
                    firstToCloneFrom = parentFrom;
                    parentFrom = parentFrom.Parent;
                }
            }

            var parentFromTotalMatrix = parentFrom.GetTotalMatrix();

            // paste clipboard
            foreach (var clip in clipboardElement.Children.Reverse())
            {
                var clipTotalMatrix = clip.GetTotalMatrix();
                if (parentFrom is ICraftingDocumentElementWithChildren fromWithChildren)
                {
                    var indexInFrom = fromWithChildren.GetChildList().IndexOf(firstToCloneFrom);
                    fromWithChildren.GetChildList().Insert(indexInFrom + 1, clip);
                    clip.Parent = parentFrom;

                    // Multiplying by the inverse of the new parent's total matrix turns the clip's
                    // total matrix back into a local transform under parentFrom.
                    var underLocalMatrix = clipTotalMatrix.PostConcat(parentFromTotalMatrix.Invert());
                    clip.Transform = CraftingMatrix.FromSKMatrix(underLocalMatrix);
                    clip.TranslateElement(5, 5);
                    if (this.MultiplyProperties.MultiplyEnabled)
                    {
                        clip.ForMultiply = true;
                    }
                }
            }

            RootElement.VerifyParents();
            CleanupEmptyGroups();
            return true;
        }

        /// <summary>
        /// Applies each name only where it is unambiguous. The group name goes to a single top-most
        /// group, the path name needs exactly one selected path with no lettering among the
        /// selection, and the image name needs exactly one selected image.
        /// </summary>
        public bool RenameElement(string groupName, string pathName, string imageName)
        {
            bool anyChanges = RenameSingleTopMostGroup(groupName);

            var svgObjects = SelectedObjects;
            bool pathNameChanged = false;

            var paths = svgObjects.Where(x => x is ICraftingDocumentPathElement);
            var letterings = paths.Where(x => x is ICraftingDocumentLetteringElement);
            if (paths.Count() == 1 && letterings.Count() == 0)
            {
                pathNameChanged = SetSelectedPathsName(pathName);
            }

            bool imageNameChanged = false;
            var images = svgObjects.Where(x => x is ICraftingDocumentImageElement);
            if (images.Count() == 1)
            {
                imageNameChanged = SetSelectedImagesName(imageName);
            }

            if (anyChanges || pathNameChanged || imageNameChanged)
                return true;

            return false;
        }

        /// <summary>
        /// Hides every selected element and runs the parent check and empty-group cleanup
        /// afterwards. Returns false only when nothing is selected.
        /// </summary>
        public bool Hide()
        {
            bool refresh = false;
            var iter = this.SelectedObjects;

            if (iter.Count() == 0)
                return refresh;

            foreach (var x in iter.Reverse())
            {
                x.IsHidden = true;
                refresh = true;
            }

            if (refresh)
            {
                RootElement.VerifyParents();
                CleanupEmptyGroups();
            }

            return refresh;
        }

        /// <summary>
        /// Unhides every element in the document. Returns false only when the document has no
        /// elements.
        /// </summary>
        public bool ShowAll()
        {
            bool refresh = false;
            var iter = this.Elements;

            if (iter.Count() == 0)
                return refresh;

            foreach (var x in iter.Reverse())
            {
                x.IsHidden = false;
                refresh = true;
            }

            if (refresh)
            {
                RootElement.VerifyParents();
                CleanupEmptyGroups();
            }

            return refresh;
        }

        /// <summary>
        /// Locks every selected element without touching the tree structure. Returns false only
        /// when nothing is selected.
        /// </summary>
        public bool Lock()
        {
            bool refresh = false;
            var iter = this.SelectedObjects;

            if (iter.Count() == 0)
                return refresh;

            foreach (var x in iter.Reverse())
            {
                x.IsLocked = true;
                refresh = true;
            }

            return refresh;
        }

        /// <summary>
        /// Unlocks every element. Returns false only when there are none.
        /// </summary>
        public bool UnlockAll()
        {
            bool refresh = false;
            var iter = this.Elements;

            if (iter.Count() == 0)
                return refresh;

            foreach (var x in iter.Reverse())
            {
                x.IsLocked = false;
                refresh = true;
            }

            return refresh;
        }

        #endregion

        #region RasterImageElementProperties

        /// <summary>
        /// Returns the name of the selected image when exactly one image is selected. Returns an
        /// empty string when none or several are selected.
        /// </summary>
        public string GetSelectedImageName()
        {
            string imageName = string.Empty;
            var status = PathPropertyState.unknown;

            foreach (var obj in this.SelectedObjects)
            {
                if (obj is ICraftingDocumentImageElement imageElement)
                {
                    // In the mixed state there is no case, so once a second image is seen the
                    // result stays empty.
                    switch (status)
                    {
                        case PathPropertyState.unknown:
                            imageName = imageElement.Name;
                            status = PathPropertyState.on;
                            break;
                        case PathPropertyState.on:
                            imageName = string.Empty;
                            status = PathPropertyState.mixed;
                            break;
                    }
                }
            }
            return imageName;
        }

        /// <summary>
        /// Returns the usage of the first selected image, with mixed when a later image has a
        /// different usage. Returns (unknown, null) when no image is selected.
        /// </summary>
        public (PathPropertyState, CraftingUsage?) GetSelectedImageElementsType()
        {
            CraftingUsage? designType = null;
            var status = PathPropertyState.unknown;

            foreach (var obj in this.SelectedObjects)
            {
                if (obj is ICraftingDocumentImageElement imageElement)
                {
                    var type = imageElement.ContainedUsage;
                    if (status == PathPropertyState.unknown)
                    {
                        designType = type;
                    }
                    switch (status)
                    {
                        case PathPropertyState.unknown:
                            status = PathPropertyState.on;
                            break;
                        case PathPropertyState.on:
                            if (!designType.Equals(type))
                            {
                                status = PathPropertyState.mixed;
                            }
                            break;
                    }
                }
            }

            return (status, designType);
        }

        /// <summary>
        /// Only guide and capture-mat-guide images count. The first sets the opacity, and each
        /// later one compares the running average with the stored value. Example: 0.5, 0.5, 1.0
        /// gives averages 0.5 (still on), then 0.667, which differs, so the result is (mixed,
        /// 0.667).
        /// </summary>
        public (PathPropertyState, float) GetSelectedImagesGuideOpacity()
        {
            float opacity = 0.0f;
            var status = PathPropertyState.unknown;

            var images = this.SelectedObjects.Where(x => x is ICraftingDocumentImageElement).Select(x => x as ICraftingDocumentImageElement);
            int cal = 0;
            float calOpacity = 0.0f;
            foreach (var img in images)
            {
                // Images of other usages are skipped and do not affect the count or the average.
                if (img?.ContainedUsage == CraftingUsage.guide || img?.ContainedUsage == CraftingUsage.capturematguide)
                {
                    cal++;
                    calOpacity += img.Opacity;
                    switch (status)
                    {
                        case PathPropertyState.unknown:
                            opacity = calOpacity;
                            status = PathPropertyState.on;
                            break;
                        case PathPropertyState.on:
                            var value = calOpacity / cal;
                            if (!opacity.Equals(value))
                            {
                                opacity = value;
                                status = PathPropertyState.mixed;
                            }
                            break;
                        case PathPropertyState.mixed:
                            opacity = calOpacity / cal;
                            break;
                    }
                }
            }

            return (status, opacity);
        }

        /// <summary>
        /// Copies the image data and pixel size of the given raster image into every selected
        /// raster image. Other image element types are left unchanged.
        /// </summary>
        public void SetSelectedImagesData(RasterImageElement rasterImageElement)
        {
            foreach (var svgObj in SelectedObjects)
            {
                if (svgObj is RasterImageElement image)
                {
                    image.SetImageData(rasterImageElement.ImageData, rasterImageElement.Image, rasterImageElement.WidthPx, rasterImageElement.HeightPx);
                }
            }
        }

        /// <summary>
        /// Sets the name on selected raster and embedded SVG images. The comparison is ordinal and
        /// treats null as different from any string. Returns whether any name changed.
        /// </summary>
        public bool SetSelectedImagesName(string name)
        {
            bool refresh = false;
            foreach (var svgObj in SelectedObjects)
            {
                if (svgObj is RasterImageElement image)
                {
                    // When both names are null nothing changes, and continue also skips the
                    // embedded-SVG check for this object.
                    if (image.Name == null && name == null)
                    {
                        continue;
                    }
                    if (image.Name == null || name == null || !name.Equals(image.Name))
                    {
                        image.Name = name;
                        refresh = true;
                    }
                }
                if (svgObj is EmbeddedSvgElement image1)
                {
                    if (image1.Name == null && name == null)
                    {
                        continue;
                    }
                    if (image1.Name == null || name == null || !name.Equals(image1.Name))
                    {
                        image1.Name = name;
                        refresh = true;
                    }
                }
            }
            return refresh;
        }


        /// <summary>
        /// Switches selected images that are not already for printing to printing usage and reports
        /// whether any changed.
        /// </summary>
        internal bool ConvertSelectedImageElementsToPrint()
        {
            bool refresh = false;
            foreach (var svgObj in SelectedObjects)
            {
                if (svgObj is ICraftingDocumentImageElement image)
                {
                    if (image.ContainedUsage != CraftingUsage.printing)
                    {
                        image.ContainedUsage = CraftingUsage.printing;
                        refresh = true;
                    }
                }
            }
            return refresh;
        }

        /// <summary>
        /// Images already of either guide usage are left alone. The others become a capture-mat
        /// guide at full opacity when designType holds that usage's name, or a plain guide at half
        /// opacity otherwise.
        /// </summary>
        internal bool ConvertSelectedImageElementsToGuide()
        {
            bool refreah = false;
            foreach (var svgObj in SelectedObjects)
            {
                if (svgObj is ICraftingDocumentImageElement image)
                {
                    if (image.ContainedUsage != CraftingUsage.guide && image.ContainedUsage != CraftingUsage.capturematguide)
                    {
                        var (pathPropertyState, objType) = GetSelectedImageElementsType();
                        // designType is the string SetSelectedImageElementsType stored just before
                        // calling this method.
                        if (designType == CraftingUsage.capturematguide.ToString())
                        {
                            image.ContainedUsage = CraftingUsage.capturematguide;
                            image.Opacity = 1f;
                            refreah = true;
                        }
                        else
                        {
                            image.ContainedUsage = CraftingUsage.guide;
                            image.Opacity = 0.5f;
                            refreah = true;
                        }
                    }
                }
            }
            return refreah;
        }

        /// <summary>
        /// Dispatches the requested usage. For both guide kinds it records the usage name in
        /// designType first, because the conversion reads it. Unsupported usages return false.
        /// </summary>
        public bool SetSelectedImageElementsType(CraftingUsage usage)
        {
            switch (usage)
            {
                case CraftingUsage.printing:
                    return ConvertSelectedImageElementsToPrint();
                case CraftingUsage.guide:
                    designType = CraftingUsage.guide.ToString();
                    return ConvertSelectedImageElementsToGuide();
                case CraftingUsage.capturematguide:
                    designType = CraftingUsage.capturematguide.ToString();
                    return ConvertSelectedImageElementsToGuide();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies the opacity only to selected guide or capture-mat-guide images whose value
        /// differs exactly, and reports whether any changed.
        /// </summary>
        public bool SetSelectedImagesGuideOpacity(float opacity)
        {
            bool refresh = false;
            Console.Write($"Crtafing Document seleceted object count = {this.SelectedObjects.Count()}");
            foreach (var svgObj in SelectedObjects)
            {
                if (svgObj is ICraftingDocumentImageElement image)
                {
                    if (image.ContainedUsage == CraftingUsage.guide || image.ContainedUsage == CraftingUsage.capturematguide)
                    {
                        if (!image.Opacity.Equals(opacity))
                        {
                            image.Opacity = opacity;
                            refresh = true;
                        }
                    }
                }
            }
            return refresh;
        }

        #endregion
    }
}
