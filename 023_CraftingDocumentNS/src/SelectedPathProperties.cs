/*
 * Works out the path type and pen type shared by a selection. Call SetPathType and SetPenType once
 * per selected element. Each property goes from unknown to on with the first value it sees, then
 * to mixed once a different value appears.
 */
namespace CraftingDocumentNS
{
    public struct SelectedPathProperties
    {
        public PathPropertyState PathTypeState;
        public CraftingPathType PathType;
        public PathPropertyState PenTypeState;
        public string PenType;

        public void SetPathType(ICraftingDocumentPathElement pathElement)
        {
            // Mixed has no case, so it stays mixed for the rest of the pass. These methods change
            // the struct itself, so calling them on a copy leaves the original unchanged.
            switch (PathTypeState)
            {
                case PathPropertyState.unknown:
                    PathType = pathElement.PathType;
                    PathTypeState = PathPropertyState.on;
                    return;
                case PathPropertyState.on:
                    if (PathType != pathElement.PathType)
                    {
                        PathTypeState = PathPropertyState.mixed;
                    }
                    return;
            }
        }

        public void SetPenType(ICraftingDocumentPathElement pathElement)
        {
            if (pathElement.PathType != CraftingPathType.pen) { return; } // if not a pen, don't set pen type
            if (pathElement.PenType == null) { return; } // it is a pen, but dragknife pens can show up with no type
            switch (PenTypeState)
            {
                case PathPropertyState.unknown:
                    PenType = pathElement.PenType;
                    PenTypeState = PathPropertyState.on;
                    return;
                case PathPropertyState.on:
                    // The string comparison is ordinal and case-sensitive, so pen types that
                    // differ only in letter case count as mixed.
                    if (PenType != pathElement.PenType)
                    {
                        PenTypeState = PathPropertyState.mixed;
                    }
                    return;
            }
        }
    }
}
