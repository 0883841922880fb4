/*
 * Event data carrying a count of coach-mark items, fixed at construction.
 */
using System;

namespace Cyvarix.Crafting.ViewModels
{
    public class CoachMarkItemsChangedEventArgs : EventArgs
    {
        public int ItemCount { get; }

        public CoachMarkItemsChangedEventArgs(int count)
        {
            ItemCount = count;
        }
    }
}
