/*
 * Empty subclass of ToggleButtonItem, marked obsolete; it adds no members or behavior.
 */
using System;

namespace Cyvarix.Crafting.Views.Controls
{
    [Obsolete("Please use class ToggleButtonItem rather than CheckButtonItem.")]
    public class CheckButtonItem : ToggleButtonItem
    {   
    }
}
