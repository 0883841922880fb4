/*
 * Encrypts and decrypts protectable elements, prunes empty or single-child groups, turns selected
 * embedded SVGs into print, pen or cut paths, and checks item bounds against the material size.
 * Encryption first spreads protection across each group's protectable children, then stores
 * ciphertext, IV and key id on every protected element. Decryption restores data, deletes elements
 * still lacking data, then prunes empty groups. Each Convert method edits a clone of the root: it
 * extracts paths, may spread the disable-resize flag, inserts the new paths, removes the
 * originals, swaps the clone in, and then flattens groups. The boundary checks also write the
 * margin fields they read.
 */
using Microsoft.Maui.Graphics;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument : ICraftingDocument
	{
		/// <summary>
		/// Static, so a single list is shared by every CraftingDocument instance.
		/// </summary>
		public static List<ICraftingDocumentElement> craftingDocumentElements = new List<ICraftingDocumentElement>();

		#region Encryption Key Signing

		/// <summary>
		/// Returns false only when the helper supplies an empty key id or key data, and then
		/// nothing is changed. Otherwise it returns true even if some elements could not be
		/// encrypted.
		/// </summary>
		public bool EncryptProtectedElements(ICraftingEncryptionHelper encryptionHelper)
		{
			var (privateKeyId, privateKeyData) = encryptionHelper.GetEncryptionKey();
			if (String.IsNullOrEmpty(privateKeyId) || String.IsNullOrEmpty(privateKeyData))
			{
				return false;
			}

			// Step 1: Propagate protection from elements to their siblings within a group
			var groupDescendants = Elements
				.Where(x => x is ICraftingDocumentElementWithChildren)
				.Select(x => x as ICraftingDocumentElementWithChildren);
			foreach (var groupDescendant in groupDescendants)
			{
				var childList = groupDescendant.GetChildList();
				var innerGroup = childList
					.Where(x => x is ICraftingElementProtectable)
					.Select(x => x as ICraftingElementProtectable);
				// If any protectable child of a group is protected, every protectable sibling
				// becomes protected. For example, in a group with A protected and B unprotected,
				// both end up protected. Children that are not protectable are left alone.
				if (innerGroup.Where(x => x.IsProtected).Any())
				{
					foreach (var innerElement in innerGroup)
					{
						innerElement.IsProtected = true;
					}
				}
			}

			// Step 2: Now, for each protected element, encrypt the data
			var protectedElements = Elements
				.Where(x => x is ICraftingElementProtectable)
				.Select(x => x as ICraftingElementProtectable)
				.Where(x => x.IsProtected);
			// The query is lazy and runs only here, after step 1, so flags set during propagation
			// are included.
			foreach (var protectedElement in protectedElements)
			{
				if (protectedElement.IsProtected == true)
				{
					var dataToEncrypt = protectedElement.GetDataToEncrypt();
					// Elements with no data to encrypt are skipped and keep whatever KeyID they
					// had.
					if (dataToEncrypt != null)
					{
						var (encryptedData, initializationVector) = encryptionHelper.Encrypt(dataToEncrypt, privateKeyData);
						// The three fields are written together or not at all, so a failed
						// encryption leaves the element unchanged.
						if (!String.IsNullOrEmpty(encryptedData) && !String.IsNullOrEmpty(initializationVector))
						{
							protectedElement.KeyID = privateKeyId;
							protectedElement.InitializationVector = initializationVector;
							protectedElement.EncryptedData = encryptedData;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true when nothing is protected or every protected element ends up holding data.
		/// Returns false if any element had to be deleted.
		/// </summary>
		public bool DecryptProtectedElements(ICraftingEncryptionHelper encryptionHelper)
		{
			var successfullyDecrypted = true;
			var protectedElements = Elements
				.OfType<ICraftingElementProtectable>()
				.Where(x => x.IsProtected == true)
				.Select(x => x as ICraftingDocumentElement);
			if (!protectedElements.Any())
			{
				return successfullyDecrypted;
			}

			// Decrypt the element
			foreach (var protectedElement in protectedElements)
			{
				if (protectedElement is ICraftingElementProtectable)
				{
					var protectable = protectedElement as ICraftingElementProtectable;
					var keyid = protectable.KeyID;
					// An empty key id, IV or ciphertext skips decryption. Such an element is then
					// judged by the second pass.
					if (!String.IsNullOrEmpty(keyid))
					{
						var initializationVector = protectable.InitializationVector;
						if (!String.IsNullOrEmpty(initializationVector))
						{
							var encryptedData = protectable.EncryptedData;
							if (!String.IsNullOrEmpty(encryptedData))
							{
								// The elements were signed at the level of keyid, so that's what we
								// need to look up first.
								var decryptionKey = encryptionHelper.GetDecryptionKey(keyid);
								// Returning null implies no private key could be found
								if (!String.IsNullOrEmpty(decryptionKey))
								{
									var decryptedData = encryptionHelper.Decrypt(encryptedData, initializationVector, decryptionKey);
									// A null result leaves the element without data, which the
									// second pass treats as a failure.
									if (decryptedData != null)
									{
										protectable.SetDecryptedData(decryptedData);
									}
								}
							}
						}
					}
				}
			}

			// Remove any non-decrypted data
			foreach (var protectedElement in protectedElements)
			{
				if (protectedElement is ICraftingElementProtectable)
				{
					var protectable = protectedElement as ICraftingElementProtectable;
					if (protectable.IsProtected)
					{
						// Success is judged by GetDataToEncrypt returning non-null, so an element
						// that already held plaintext counts as decrypted.
						var decryptedData = protectable.GetDataToEncrypt();
						if (decryptedData == null)
						{
							successfullyDecrypted = false;
							// An element that could not be decrypted is removed from the document
							// rather than kept with its ciphertext.
							DeleteElement(protectedElement);
						}
					}
				}
			}
			// Deletions can leave groups with no children, so empty groups are pruned afterwards.
			CleanupEmptyGroups();

			return successfullyDecrypted;
		}

		#endregion Encryption Key Signing

		#region Cleanup groups
		/// <summary>
		/// Each pass removes the first group that has no children. The loop is capped at the
		/// starting element count and stops early when none is left. Removing a group can empty its
		/// parent, which a later pass picks up. For example, if G holds only an empty group H, pass
		/// 1 removes H and pass 2 removes G.
		/// </summary>
		public void CleanupEmptyGroups()
		{
			for (int count = Enumerate.Count(), x = 0; x < count; x++)
			{
				var availabeGroups = Enumerate
					.Where(x => CraftingElementTypeExtension.IsGroupType(x))
					.Select(x => x as ICraftingDocumentElementWithChildren)
					.Where(x => x.GetChildList().Count() < 1);
				if (availabeGroups.Count() == 0)
				{
					break;
				}

				var availableFirstGroup = availabeGroups.First();
				var totalObject = availableFirstGroup as ICraftingDocumentElement;
				var parentElement = totalObject.Parent;
				var grandParentObject = totalObject.Parent as ICraftingDocumentElementWithChildren;
				// Finds the group's position by reference equality in its parent's Children, then
				// removes it through the same parent's child list.
				var totalObjectIndex =
					parentElement.Children.Select((item, index) => (item, index))
					.Where(thing => thing.item == totalObject)
					.First()
					.index;
				grandParentObject.GetChildList().RemoveAt(totalObjectIndex);
			}
			// Parent links are re-checked after the tree has been restructured.
			RootElement.VerifyParents();
		}

		/// <summary>
		/// Like CleanupEmptyGroups, but it also dissolves groups with exactly one child. The child
		/// is lifted into the group's parent before the group is removed.
		/// </summary>
		public void CleanupSingletonOrEmptyGroups()
		{
			for (int count = Enumerate.Count(), x = 0; x < count; x++)
			{
				var availabeGroups = Enumerate
					.Where(x => CraftingElementTypeExtension.IsGroupType(x))
					.Select(x => x as ICraftingDocumentElementWithChildren)
					.Where(x => x.GetChildList().Count() < 2);
				if (availabeGroups.Count() == 0)
				{
					break;
				}

				var availableFirstGroup = availabeGroups.First();
				var totalObject = availableFirstGroup as ICraftingDocumentElement;
				var parentObject = totalObject.Parent;
				var grandParentObject = totalObject.Parent as ICraftingDocumentElementWithChildren;
				var totalObjectIndex =
					parentObject.Children.Select((item, index) => (item, index))
					.Where(thing => thing.item == totalObject)
					.First()
					.index;
				if(availableFirstGroup.GetChildList().Count() == 1)
				{
					var onlyItem = availableFirstGroup.GetChildList().ElementAt(0);
					// The child's total matrix is captured before reparenting, because after the
					// move GetTotalMatrix would reflect the new parent.
					var onlyTotalMatrix = onlyItem.GetTotalMatrix();

					// Inserting at index + 1 places the child right after its group, so
					// totalObjectIndex still points at the group for the RemoveAt below.
					grandParentObject.GetChildList().Insert( totalObjectIndex + 1, onlyItem);
					onlyItem.Parent = parentObject;

					// Combines the child's old total matrix with the inverse of the new parent's
					// total matrix. This keeps the child's overall placement the same under its
					// new parent.
					var postConcatOnlyTotalMatrix = onlyTotalMatrix.PostConcat(parentObject.GetTotalMatrix().Invert());
					onlyItem.Transform = CraftingMatrix.FromSKMatrix(postConcatOnlyTotalMatrix);
				}
				grandParentObject.GetChildList().RemoveAt(totalObjectIndex);
			}
			RootElement.VerifyParents();
		}
		#endregion Cleanup groups

		#region Svg To Print and Cut

		/// <summary>
		/// converting Selected embedded svgs  to  print paths
		/// </summary>
		public ExtractPathsStatus ConvertSelectedEmbeddedSvgsToPrints()
		{
			// All edits go to a clone, which replaces _rootElement only at the end. An early
			// return discards the clone.
			var clonedElement = (RootElement)_rootElement.Clone();
			var result = clonedElement.ExtractPathsFromSelectedEmbeddedSvgs(CraftingPathType.print);
			var removeableElemnts = result?.ElementsToBeRemoved;
			var selectedObject = SelectedObjects.Where(x => x is not null);
			if (removeableElemnts != null)
			{
				// If any element being replaced had resizing disabled, the flag spreads to the
				// clone root, every new path, and each selected object along with all descendants
				// of selected groups.
				if (removeableElemnts.Any(x => x.IsDisableResize == true))
				{
					clonedElement.IsDisableResize = true;
					//newpath assign true
					result?.NewPaths?.ForEach(x => x.IsDisableResize = true);
					//selctedPath assign true
					selectedObject.ToList().ForEach(i =>
					{
						if (i.IsGroupType())
						{
							i.Enumerate().ToList().ForEach(a => a.IsDisableResize = true);
						}
						i.IsDisableResize = true;
					});
				}
			}
			var white = new CraftingDocumentRGB
			{
				r = 255,
				g = 255,
				b = 255
			};

			if (result.Status == ExtractPathsStatus.failed_no_valid_paths_found)
			{
				return result.Status;
			}

			// Strokes are copied only when there is exactly one per new path, so index i pairs
			// path i with stroke i. With 3 paths and 3 strokes each path gets its own stroke; with
			// 3 paths and 2 strokes, none are copied.
			var hasOldStroke = result.PathStrokes.Count == result.NewPaths.Count;
			for (int i = 0; i < result.NewPaths.Count; i++)
			{
				var newPath = result.NewPaths.ElementAtOrDefault(i);
				var stroke = result.PathStrokes.ElementAtOrDefault(i);
				if (newPath == null)
					continue;

				if (result.NewPaths[i] is not PathElement pathElement)
					continue;

				// Cut paths keep their existing properties; only the remaining paths are turned
				// into print paths.
				if (pathElement.PathType == CraftingPathType.cut)
					continue;

				var pathProperties = new PathProperties { PathType = CraftingPathType.print };

				// Paths inside an attached group take that group's material color; all others get
				// white.
				var color = white;  //color will stay white for no group case
				if (pathElement.IsInAttachedGroup())
				{
					//Now Color will be Group color
					color = pathElement.MaterialColor;
				}

				// preserve fill
				if (pathElement.Fill is not null)
					pathProperties.Fill = pathElement.Fill;

				// preserve stroke
				if (hasOldStroke)
				{
					// Item2 of the stroke tuple is the width and Item1 is the stroke value.
					pathProperties.StrokeWidth = stroke.Item2;
					pathProperties.Stroke = stroke.Item1;
				}
				pathElement.SetPathProperties(pathProperties, materialColor: color);

			}
			// New paths go into the clone first, and only afterwards are the source elements
			// detached from their parents.
			InsertImpl(result.NewPaths, null, true, clonedElement);
			foreach (var i in result.ElementsToBeRemoved)
			{
				((i.Parent as ICraftingDocumentElementWithChildren)).GetChildList().Remove(i);
			}
			_rootElement = clonedElement;
			// Runs after the swap so it can flatten groups that the removals left with zero or one
			// child.
			CleanupSingletonOrEmptyGroups();
			return result.Status;
		}

		#region -  Convert to paths NEW: DA273.
		/// <summary>
		/// Same flow as ConvertSelectedEmbeddedSvgsToPrints, except every new path, cut paths
		/// included, becomes a pen path with a white material color. Fill and stroke are not
		/// touched.
		/// </summary>
		public ExtractPathsStatus ConvertSelectedEmbeddedSvgsToPens()
		{
			var clonedElement = (RootElement)_rootElement.Clone();
			var result = clonedElement.ExtractPathsFromSelectedEmbeddedSvgs(CraftingPathType.pen);
			var removeableElemnts = result?.ElementsToBeRemoved;
			var selectedObject = SelectedObjects.Where(x => x is not null);

			if (removeableElemnts != null)
			{
				if (removeableElemnts.Any(x => x.IsDisableResize == true))
				{
					clonedElement.IsDisableResize = true;
					//newpath assign true
					result?.NewPaths?.ForEach(x => x.IsDisableResize = true);
					//selctedPath assign true
					selectedObject.ToList().ForEach(i =>
					{
						if (i.IsGroupType())
						{
							i.Enumerate().ToList().ForEach(a => a.IsDisableResize = true);
						}
						i.IsDisableResize = true;
					});
				}
			}

			var white = new CraftingDocumentRGB
			{
				r = 255,
				g = 255,
				b = 255
			};

			if (result.Status == ExtractPathsStatus.failed_no_valid_paths_found)
			{
				return result.Status;
			}

			// Every converted path becomes a pen path with a white material color.
			foreach (var craftingDocumentElement in result.NewPaths)
			{
				if (craftingDocumentElement is ICraftingDocumentPathElement path)
				{
					path.PathType = CraftingPathType.pen;
					path.MaterialColor = white;
				}
			}

			InsertImpl(result.NewPaths, null, true, clonedElement);
			foreach (var i in result.ElementsToBeRemoved)
			{
				((i.Parent as ICraftingDocumentElementWithChildren)).GetChildList().Remove(i);
			}
			_rootElement = clonedElement;
			CleanupSingletonOrEmptyGroups();
			return result.Status;
		}
        #endregion

        /// <summary>
        /// Extracts paths from the selected embedded svgs without modifying the root element.
        /// </summary>
        public ExtractedPathsResult ExtractPathsFromSelectedEmbeddedSvgs()
		{
			// Extraction runs on a clone, so the document is unchanged. The returned result refers
			// to elements of that discarded clone.
			var clonedElement = (RootElement)_rootElement.Clone();
			return clonedElement.ExtractPathsFromSelectedEmbeddedSvgs(CraftingPathType.cut);
		}

		/// <summary>
		/// converting Selected embedded svgs  to  cuting paths
		/// </summary>
		public ExtractPathsStatus ConvertSelectedEmbeddedSvgsToCuttingPaths()
		{
			// Same flow as the print conversion, but the extracted paths are inserted without
			// changing their type or style.
			var clonedElement = (RootElement)_rootElement.Clone();
			var result = clonedElement.ExtractPathsFromSelectedEmbeddedSvgs(CraftingPathType.cut);
			var removeableElemnts = result?.ElementsToBeRemoved;
			var selectedObject = SelectedObjects.Where(x => x is not null);
			if (removeableElemnts != null)
			{
				if (removeableElemnts.Any(x => x.IsDisableResize == true))
				{
					clonedElement.IsDisableResize = true;
					//newpath assign true
					result?.NewPaths?.ForEach(x => x.IsDisableResize = true);
					//selctedPath assign true
					selectedObject.ToList().ForEach(i =>
					{
						if (i.IsGroupType())
						{
							i.Enumerate().ToList().ForEach(a => a.IsDisableResize = true);
						}
						i.IsDisableResize = true;
					});
				}
			}

			if (result.Status == ExtractPathsStatus.failed_no_valid_paths_found)
			{
				return result.Status;
			}

			InsertImpl(result.NewPaths, null, true, clonedElement);
			foreach (var i in result.ElementsToBeRemoved)
			{
				((i.Parent as ICraftingDocumentElementWithChildren)).GetChildList().Remove(i);
			}
			_rootElement = clonedElement;
			CleanupSingletonOrEmptyGroups();
			return result.Status;
		}
		#endregion Svg To Print and Cut

		#region Utils

		/// <summary>
		/// A null child transform counts as identity, so parent is returned as is. Otherwise
		/// PreConcat gives parent × child, which applies the child's transform to points first.
		/// </summary>
		internal static SKMatrix ConcatTransform(SKMatrix parent, CraftingMatrix child)
		{
			if (child == null)
			{
				return parent;
			}
			return parent.PreConcat(child.ToSKMatrix());
		}

		#endregion Utils
        /// <summary>
        /// All values are in millimetres. A null boundary counts as fitting.
        /// </summary>
        /// <summary>
        /// The layout settings the boundary checks read.
        /// </summary>
        private struct BoundaryCheckSettings { public bool isNewCommandsRequired, isMatlessMaterial; public float materialSizeWidthInMm, materialSizeHeightInMm; }
        /// <summary>
        /// Returns true when there is no boundary. It sets MatlessMarginYValue and
        /// MatlessMarginXValue as a side effect, even though the non-matless check does not read
        /// them. The settings are passed by ref but never changed.
        /// </summary>
        private bool IsWithinMaterialBoundary(SKRect? boundary, ref CraftingDocument.BoundaryCheckSettings settings) {
            if (boundary.HasValue) {
                float estimatedTextWidth = 2f;
                SKRect itemsboundary = boundary.Value;
                MatlessMarginYValue = settings.isNewCommandsRequired ? MarginY_Matless : MarginY_Prev;
                MatlessMarginXValue = settings.isNewCommandsRequired ? 12 : MarginX_Prev;
                if(settings.isMatlessMaterial) {
                    // Matless bounds are: left at least MatlessMarginXValue (12 when new commands
                    // are required), top at least MatlessMarginYValue, right at most the width
                    // minus MarginX_Prev, and bottom at most the height minus 3.
                    return (((((itemsboundary.Left >= MatlessMarginXValue) && (itemsboundary.Top >= MatlessMarginYValue)) && (itemsboundary.Right <= ((settings.materialSizeWidthInMm - MarginX_Prev)))) && (itemsboundary.Bottom <= (settings.materialSizeHeightInMm - 3f))));
                }
                // Otherwise the bounds are left ≥ 3, top ≥ 5, right ≤ width − 7 and bottom ≤
                // height − 5. For a 300 × 300 mm material, the right edge may reach 293 and the
                // bottom edge 295.
                return (((((itemsboundary.Left >= 3f) && (itemsboundary.Top >= (3f + estimatedTextWidth))) && (itemsboundary.Right <= (((settings.materialSizeWidthInMm - (3f + estimatedTextWidth)) - 2f)))) && (itemsboundary.Bottom <= (settings.materialSizeHeightInMm - 5f))));
            }
            return true;
        }
        private bool IsWithinHalfInchMarginBoundary(SKRect? boundary, ref CraftingDocument.BoundaryCheckSettings settings) {
            // HalfInchMarginValue is assigned before the null check, so it changes even when the
            // boundary is null.
            HalfInchMarginValue = settings.isNewCommandsRequired ? 5 : 12;
            if (boundary.HasValue) {
                float estimatedTextWidth = 2f;
                SKRect itemsboundary = boundary.Value;
                // The top edge must be at least HalfInchMarginValue + 3, which is 8 with new
                // commands and 15 without. The other three edges use the same limits as the
                // non-matless material check.
                return (((((itemsboundary.Left >= 3f) && (itemsboundary.Top >= (HalfInchMarginValue + 3f))) && (itemsboundary.Right <= (((settings.materialSizeWidthInMm - (3f + estimatedTextWidth)) - 2f)))) && (itemsboundary.Bottom <= (settings.materialSizeHeightInMm - 5f))));
            }
            return true;
        }
    }
}
