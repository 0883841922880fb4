/*
 * Holds the settings of a multiply operation and merges the path and pen types of selected path
 * elements into one summary per property. SelectedPathProperties is fed one element at a time.
 * Each state goes from unknown to on with the first value it sees, and to mixed once a different
 * value arrives.
 */
namespace CraftingDocumentNS
{
    public struct MultiplyProperties
    {
        public int HorizontalRepeats { get; set; }
        public int VerticalRepeats { get; set; }
        public int BalanceElements { get; set; }
        public float HorizontalSize { get; set; }
        public float VerticalSize { get; set; }
        public bool HorizontalMirrorOn { get; set; }
        public bool VerticalMirrorOn { get; set; }
        public bool GroupOn { get; set; }
        public bool FillMatOn { get; set; }
        public int FillMatHorizontalRepeats { get; set; }
        public float FillMatOffset { get; set; }
        public int FillMatVerticalRepeats { get; set; }
        public string SelectedMatItem { get; set; }
        public MultiplySelectionEnum MultiplySelectionState { get; set; }
        public MultiplyActionEnum MultiplyUndoAction { get; set; }
        public MultiplyActionEnum MultiplyRedoAction { get; set; }
        public bool MultiplyEnabled { get; set; }
    }

    /// <summary>
    /// Calls must be made on a variable rather than on a copied value, because this is a struct and
    /// its state would otherwise be lost between elements. A fresh merge needs both states set to
    /// unknown first.
    /// </summary>
    public struct SelectedPathProperties
    {
        public PathPropertyState PathTypeState;
        public CraftingPathType PathType;
        public PathPropertyState PenTypeState;
        public string PenType;

        /// <summary>
        /// Example: if the elements are cut, cut, then score, the state goes unknown, then on with
        /// cut, then stays on, then becomes mixed. PathType keeps cut.
        /// </summary>
        public void SetPathType(ICraftingDocumentPathElement pathElement)
        {
            switch (PathTypeState)
            {
                case PathPropertyState.unknown:
                    PathType = pathElement.PathType;
                    PathTypeState = PathPropertyState.on;
                    break;
                // Once the state is mixed, it stays mixed for every later element. PathType keeps
                // the first value seen.
                case PathPropertyState.on:
                    if (PathType != pathElement.PathType)
                    {
                        PathTypeState = PathPropertyState.mixed;
                    }
                    break;
                // Off is never left here, so elements fed in that state change nothing.
                case PathPropertyState.off:
                    break;
                case PathPropertyState.mixed:
                    break;
                default:
                    break;
            }

        }

        public void SetPenType(ICraftingDocumentPathElement pathElement)
        {
            // Only pen paths that carry a pen type take part. Other elements leave PenTypeState
            // unchanged, so a selection without pens can stay unknown.
            if (pathElement.PathType != CraftingPathType.pen) return;
            if (pathElement.PenType == null) return;
            switch (PenTypeState)
            {
                case PathPropertyState.unknown:
                    PenType = pathElement.PenType;
                    PenTypeState = PathPropertyState.on;
                    break;
                case PathPropertyState.on:
                    if (PenType != pathElement.PenType)
                    {
                        PenTypeState = PathPropertyState.mixed;
                    }
                    break;
                case PathPropertyState.off:
                    break;
                case PathPropertyState.mixed:
                    break;
                default:
                    break;
            }
        }
    }

}
