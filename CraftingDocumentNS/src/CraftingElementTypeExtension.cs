/*
 * Classifies document elements by runtime type into CraftingElementType and CraftingUsage values
 * and answers questions about groups. The group checks build on ElementType.
 * TopMostAttachedGroupElement walks up the Parent chain, and IsInAttachedGroup and MaterialColor
 * depend on that walk. MaterialColor and IsProtected inspect leaf nodes through GetLeafNodes.
 */
using CraftingDocumentNS;
namespace CraftingDocumentNS 
{


    public static class CraftingElementTypeExtension
    {

        public static CraftingElementType ElementType(this ICraftingDocumentElement element)
        {
            // Patterns are tried in order, and an element matching none of them throws.
            // IsGroupType, IsParentGroupType and IsAttachedGroupType can therefore throw too.
            switch (element)
            {
                case PathElement p: return CraftingElementType.path;
                case GroupElement g: return CraftingElementType.group;
                case RootElement r: return CraftingElementType.root;
                case EmbeddedSvgElement e: return CraftingElementType.embeddedSvg;
                case RasterImageElement r:
                    {
                        // A raster image whose ContainedUsage is capturematguide gets its own
                        // element type instead of image.
                        if (r is ICraftingDocumentImageElement i && i.ContainedUsage == CraftingUsage.capturematguide)
                        {
                            return CraftingElementType.capturematguide;
                        }
                        else
                        {
                            return CraftingElementType.image;
                        }
                    }
                case LetteringElement l: return CraftingElementType.lettering;

                default: throw new Exception("Unexpected element value.");
            }
        }

        public static CraftingUsage ElementTypeUsage(this ICraftingDocumentElement element)
        {
            switch (element)
            {
                case PathElement p:
                    return p.Usage;
                case LetteringElement l:
                    return l.Usage;
                case RasterImageElement i:
                    return i.Usage;
                case EmbeddedSvgElement s:
                    return s.Usage;
                // Groups, the root and other unlisted types carry no usage, so they map to none.
                default: return CraftingUsage.none;
            }

        }

        public static bool IsGroupType(this ICraftingDocumentElement elem)
        {
            return elem.ElementType() == CraftingElementType.group;
        }
        public static bool IsParentGroupType(this ICraftingDocumentElement elem)
        {
            if (elem.Parent == null)
                return false;
            return elem.Parent.ElementType() == CraftingElementType.group;
        }

        /// <summary>
        /// Only a group-typed element that also exposes children can report attachment; anything
        /// else counts as unattached.
        /// </summary>
        public static bool IsAttachedGroupType(this ICraftingDocumentElement elem)
        {
            if (elem.ElementType() == CraftingElementType.group)
            {
                if (elem is ICraftingDocumentElementWithChildren g)
                {
                    return g.IsAttached;
                }
            }
            return false;
        }

        /// <summary>
        /// Climbs through consecutive group ancestors, keeping the highest attached one and passing
        /// over unattached ones, and stops at the first non-group ancestor. Example: a path in
        /// attached group A, inside unattached group B, inside the root, returns A. With no
        /// attached ancestor the element itself is returned, since the element is never tested.
        /// </summary>
        public static ICraftingDocumentElement TopMostAttachedGroupElement(this ICraftingDocumentElement element)
        {
            ICraftingDocumentElement? t = element;
            ICraftingDocumentElement? e = element.Parent;

            while (e != null && e.IsGroupType())
            {
                if (e.IsAttachedGroupType())
                    t = e;
                e = e.Parent;
            }
            return t;


        }

        /// <summary>
        /// This is a reference comparison, so it is true only when the climb found some attached
        /// ancestor.
        /// </summary>
        public static bool IsInAttachedGroup(this ICraftingDocumentElement element)
        {
            if (element.TopMostAttachedGroupElement() == element)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// This flips IsExpanded rather than setting it; false only means the element has no
        /// children to toggle.
        /// </summary>
        public static bool SetGroupExpanded(this ICraftingDocumentElement element)
        {
            if (element is not ICraftingDocumentElementWithChildren e)
                return false;
            e.IsExpanded = !e.IsExpanded;
            return true;
        }

        public static bool IsGroupExpanded(this ICraftingDocumentElement element)
        {
            if (element is not ICraftingDocumentElementWithChildren e)
                return false;
            if (e.IsExpanded == false)
                return false;
            return true;
        }
        
        /// <summary>
        /// Takes the colour of the first path leaf under the top-most attached group, so members of
        /// one attached group report the same colour; white if there is no path leaf.
        /// </summary>
        public static CraftingDocumentRGB MaterialColor(this ICraftingDocumentElement e)
        {

            CraftingDocumentRGB white()
            {
                return new() { r = 255, g = 255, b = 255 };
            }

            foreach (var n in e.TopMostAttachedGroupElement().GetLeafNodes())
            {
                if (n is ICraftingDocumentPathElement p)
                {
                    return p.MaterialColor;
                }
            }
            return white();

        }

        /// <summary>
        /// True as soon as any leaf is protectable and flagged protected.
        /// </summary>
        public static bool IsProtected(this ICraftingDocumentElement elem)
        {

            foreach (var e in elem.GetLeafNodes())
            {
                if (e is ICraftingElementProtectable f && f.IsProtected)
                    return true;
            }
            return false;
        }
    }
}
