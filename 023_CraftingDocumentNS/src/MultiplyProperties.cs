/*
 * A plain value type with auto-properties and no logic: repeat counts and sizes per axis, mirror
 * and group flags, and the selection, undo, redo and enabled values. Each assignment or call
 * copies every field, so changing a copy leaves the original unchanged.
 */
namespace CraftingDocumentNS
{
    /*
    struct to store state of selection/enable state/undo-redo-state of the automultiply/tesselating function
    */
    public struct MultiplyProperties
    {
        public int HorizontalRepeats { get; set; }
        public int VerticalRepeats { get; set; }
        public float HorizontalSize { get; set; }
        public float VerticalSize { get; set; }
        public bool HorizontalMirrorOn { get; set; }
        public bool VerticalMirrorOn { get; set; }
        public bool GroupOn { get; set; }
        public MultiplySelectionEnum MultiplySelectionState { get; set; }
        public MultiplyActionEnum MultiplyUndoAction { get; set; }
		public MultiplyActionEnum MultiplyRedoAction { get; set; }
        public bool MultiplyEnabled { get; set; }
    }
}
