/*
 * Declares helper types for the canvas page and a shared touch-state holder. The page gains a
 * selection-multiply mode enum, private structs that bundle numbers with a page or view model
 * reference, and a two-value point-result enum. SharedTouchState keeps mutable touch data and
 * classifies scrollbar touches through IsScrollbar.
 */
using quasaBex.ThreadPaths.ThreadPaths;
using SkiaSharp;
using System;
using Math = System.Math;
using EmbroideryApp.ViewModels;
using quasaBex.Embroidery;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views
{
    public partial class CraftingMachineCanvasPage : ContentPage
    {
        public enum MultiplySelectionEnum { None, Horizontal, Vertical, Tiles, FillMat }

        private struct atr
        {
            public double heightOfSubMenu;
            public double oyTopAfterNegMargin;
            public float heightAvailable;
            public CraftingMachineCanvasPage jzx;
        }

        private struct att
        {
            public EmbroideryApp.ViewModels.IToolbarViewModel tvm;
        }
        private struct atv
        {
            public float cw;
            public float ch;
            public EmbroideryApp.ViewModels.CraftingMachineCanvasPageViewModel vm;
        }
        private struct atw
        {
            public float cw;
            public float ch;
            public EmbroideryApp.ViewModels.CraftingMachineCanvasPageViewModel vm;
        }
        private struct atx
        {
            public float canvasWidthInPixels;
            public float canvasHeightInPixels;
            public EmbroideryApp.ViewModels.CraftingMachineCanvasPageViewModel vm;
        }
        /// <summary>
        /// Reports whether applying the selection transform accepted or rejected a point.
        /// </summary>
        private enum ApplySelectionTransformResult { acceptedPoint, rejectedPoint }

    }

    internal class SharedTouchState
    {
        internal bool HasCapturedTracker { get; set; }
        /// <summary>
        /// Null means no touch type is set, so both comparisons in IsScrollbar are false and it
        /// reports no scrollbar.
        /// </summary>
        internal TouchType? TouchType { get; set; }
        internal SKPoint TouchPoint { get; set; }
        internal EmbroideryApp.Views.Controls.PathHandleType? RectCorner { get; set; }
        internal int SelectionChangeCount { get; set; }
        internal Action AddPreUndo { get; set; }

        /// <summary>
        /// The out tuple is always set and at most one flag is true: scrollbarVertical gives (true,
        /// false), scrollbarHorizontal gives (false, true), and any other value gives (false,
        /// false) and returns false.
        /// </summary>
        internal bool IsScrollbar(out (bool vert, bool horiz) sb)
        {
            if (TouchType == EmbroideryApp.Views.TouchType.scrollbarVertical)
            {
                sb = (true, false);
                return true;
            }
            if (TouchType == EmbroideryApp.Views.TouchType.scrollbarHorizontal)
            {
                sb = (false, true);
                return true;
            }
            sb = (false, false);
            return false;
        }
    }
}
