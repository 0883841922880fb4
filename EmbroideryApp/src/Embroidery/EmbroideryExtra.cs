using System;

namespace EmbroideryApp.Embroidery
{
    /// <summary>
    /// None is the first member, so an unset or default SelectionStateEnum reads as no selection.
    /// </summary>
    public enum SelectionStateEnum
    {
        /// <summary>No selection</summary>
        None,
        /// <summary>Single object selected</summary>
        Single,
        /// <summary>Multiple items selected but not grouped</summary>
        Multiple,
        /// <summary>Multiple items selected, should be grouped (is or can be)</summary>
        Group,
    }

    /// <summary>
    /// Embroidery Export Settings mobile version
    /// </summary>
    public struct ExportSettings
    {
        /// <summary>
        /// In a default ExportSettings every flag is false and every nested option is zero. Being a
        /// struct, each assignment copies the whole set, including the nested options.
        /// </summary>
        public bool Combine;
        public bool RemoveOverlap;
        public bool ColorSort;
        public ExportStitchOptimization StitchOptimization;
        public bool FlipDesign;
        public int Decoration;
        public ExportSplitOptions SplitOptions;
    }

    /// <summary>
    /// Embroidery Export Split Options mobile version
    /// </summary>
    public struct ExportSplitOptions
    {
        public int SplitMethod;
        public int IntelligentToleranceInDmm;
        public int StraightLineCompensation;
        public bool AlignmentStitchesForTurnableHoop;
    }

    /// <summary>
    /// Embroidery Export Stitch Optimisation options mobile version
    /// </summary>
    public struct ExportStitchOptimization
    {
        public bool OptimizeStitchLength;
        public double StitchRemovalSensitivity;
        public double MinimumSignificantStitchLengthInDmm;
    }


    /// <summary>
    /// Frame Settings mobile version
    /// </summary>
    public struct FrameSettings
    {
        /// <summary>
        /// In a default struct uuid is null, not empty.
        /// </summary>
        public string uuid;
        public int shapeIndex;
        /// <summary>
        /// Sizes and gaps are whole tenths of a millimetre, so 1000 means 100 mm and finer steps
        /// cannot be stored.
        /// </summary>
        public int frameSizeTenthMM;
        /// <summary>
        /// Whole percentages only, so 50 stands for half and fractional percents cannot be held.
        /// </summary>
        public int frameWidthPercent;
        public int frameHeightPercent;
        public bool frameSurroundIsMarginType;
        public int frameMarginGapTenthMM;
        public bool frameGroup;
    }

    /// <summary>
    /// Flourish Settings mobile version
    /// </summary>
    public struct FlourishSettings
    {
        public string uuid;
        public int shapeIndex;
        public int placement;
        public int flourishSizeTenthMM;
        public int flourishSizePercent;
        public int flourishWidthPercent;
        public int flourishHeightPercent;
        public int flourishMarginGapTenthMM;
        public bool flourishGroup;
    }
}
