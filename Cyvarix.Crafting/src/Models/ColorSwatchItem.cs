/*
 * Backs a colour picker with bindable swatches. Each swatch pairs a colour with a selection flag,
 * and both raise change notifications so bound views update. Two static factories build the lists:
 * one for the last-used row and one for the full palette. Every call creates new instances, so one
 * caller's selection state is never shared with another's.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace Cyvarix.Crafting.Models;

public class ColorSwatchItem : ObservableObject
{
    private Color _backgroundColor;
    public Color BackgroundColor
    {
        get => _backgroundColor;
        // SetProperty from the MVVM toolkit stores the value and raises PropertyChanged only when
        // the new colour differs from the stored one.
        set => SetProperty(ref _backgroundColor, value);
    } 

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        // Selection lives on each item and nothing here clears the others, so keeping a single
        // selected swatch is up to the caller.
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Returns six new items that all share one colour and start unselected. The list length fixes
    /// how many last-used slots a bound view shows.
    /// </summary>
    public static List<ColorSwatchItem> GetLastUsedColorItems()
    {
        // Each entry is a separate object even though the colours match, so selecting one slot
        // does not mark the others.
        return new List<ColorSwatchItem>
        {
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
        };
    }

    /// <summary>
    /// Builds the full palette: 42 fresh, unselected items in a fixed display order. Its first
    /// entry has the same colour as the last-used placeholders.
    /// </summary>
    public static List<ColorSwatchItem> GetAllSwatchItems()
    {
        // The order here is the order the swatches are laid out when bound. Inserting an entry
        // shifts the position of every swatch after it.
        return new List<ColorSwatchItem>
        {
            new(){ BackgroundColor = Color.FromArgb("#FFFFFF") },
            new(){ BackgroundColor = Color.FromArgb("#CCCCCC") },
            new(){ BackgroundColor = Color.FromArgb("#999999") },
            new(){ BackgroundColor = Color.FromArgb("#666666") },
            new(){ BackgroundColor = Color.FromArgb("#333333") },
            new(){ BackgroundColor = Color.FromArgb("#000000") },
            new(){ BackgroundColor = Color.FromArgb("#7B0013") },
            new(){ BackgroundColor = Color.FromArgb("#B62A31") },
            new(){ BackgroundColor = Color.FromArgb("#ED1C24") },
            new(){ BackgroundColor = Color.FromArgb("#E5377C") },
            new(){ BackgroundColor = Color.FromArgb("#FFAEC9") },
            new(){ BackgroundColor = Color.FromArgb("#DD5717") },
            new(){ BackgroundColor = Color.FromArgb("#FF7F27") },
            new(){ BackgroundColor = Color.FromArgb("#FFC90E") },
            new(){ BackgroundColor = Color.FromArgb("#FFF200") },
            new(){ BackgroundColor = Color.FromArgb("#FBF69F") },
            new(){ BackgroundColor = Color.FromArgb("#B5E61D") },
            new(){ BackgroundColor = Color.FromArgb("#3EE338") },
            new(){ BackgroundColor = Color.FromArgb("#255D23") },
            new(){ BackgroundColor = Color.FromArgb("#269346") },
            new(){ BackgroundColor = Color.FromArgb("#43B574") },
            new(){ BackgroundColor = Color.FromArgb("#00B5A7") },
            new(){ BackgroundColor = Color.FromArgb("#5BE1D6") },
            new(){ BackgroundColor = Color.FromArgb("#85C3FF") },
            new(){ BackgroundColor = Color.FromArgb("#4594F1") },
            new(){ BackgroundColor = Color.FromArgb("#3673BB") },
            new(){ BackgroundColor = Color.FromArgb("#3F48CC") },
            new(){ BackgroundColor = Color.FromArgb("#24217D") },
            new(){ BackgroundColor = Color.FromArgb("#7092BE") },
            new(){ BackgroundColor = Color.FromArgb("#C8BFE7") },
            new(){ BackgroundColor = Color.FromArgb("#C67BFD") },
            new(){ BackgroundColor = Color.FromArgb("#A349A4") },
            new(){ BackgroundColor = Color.FromArgb("#6E2184") },
            new(){ BackgroundColor = Color.FromArgb("#C0B59C") },
            new(){ BackgroundColor = Color.FromArgb("#716658") },
            new(){ BackgroundColor = Color.FromArgb("#584A42") },
            new(){ BackgroundColor = Color.FromArgb("#FFE7BE") },
            new(){ BackgroundColor = Color.FromArgb("#FACE83") },
            new(){ BackgroundColor = Color.FromArgb("#C09B6E") },
            new(){ BackgroundColor = Color.FromArgb("#B97A57") },
            new(){ BackgroundColor = Color.FromArgb("#724D2B") },
            new(){ BackgroundColor = Color.FromArgb("#3A2516") }
        };
    }
}
