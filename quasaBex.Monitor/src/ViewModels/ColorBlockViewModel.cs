/*
 * Wraps one ColorBlock for display and picks its brush, stroke dash pattern and label in the
 * constructor from the block's type and first thread colour. Basting blocks get a fixed colour, a
 * dashed stroke and a localized basting label. Every other type gets a solid stroke and no label.
 * Stitch count, completion, in-progress and progress values are plain observable state, set from
 * outside, that raise change notifications.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Services;
using static Cyvarix.Crafting.Services.II18nExtensions;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting;

namespace quasaBex.Monitor.ViewModels;


public class ColorBlockViewModel : ObservableObject
{
    private long _currentStitch;
    private bool _isComplete;
    
    private bool _isInProgress;
    private double _progress;
    private DoubleCollection _dashArray;

    public ColorBlockViewModel(ColorBlock colorBlock, II18n i18n)
    {
        this.ColorBlock = colorBlock;
        // Null when ThreadColors is null or empty, or when the first entry has no threadColor; the
        // non-basting branch then falls back to a fixed colour.
        var stopCode = this.ColorBlock.ThreadColors?.FirstOrDefault()?.threadColor;
        if (this.ColorBlock.Type == ColorBlockType.basting)
        {
            this.Color = new SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb("F0F0F0"));
            this.DashArray = new DoubleCollection { 6, 4 };
            this.BastingInfo = i18n.GetString(LanguageKeys.basting);
        }
        else
        {
            this.Color = !string.IsNullOrEmpty(stopCode) ? new SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb(stopCode)) : new SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb("FF6A00"));
            // The first dash length, long.MaxValue converted to double, is far longer than any
            // drawn stroke, so the one-unit gap never appears and the line renders continuous.
            this.DashArray = new DoubleCollection { long.MaxValue, 1 };
            this.BastingInfo = "";
        }
    }

    public string BastingInfo { get; }

    public DoubleCollection DashArray
    {
        get => _dashArray;
        private set => SetProperty(ref _dashArray, value);
    }

    public Brush Color { get; }
    public ColorBlock ColorBlock { get; }

    /// <summary>
    /// SetProperty raises PropertyChanged only when the new value differs from the stored one, so
    /// repeated assignments of the same stitch count notify nothing.
    /// </summary>
    public long CurrentStitch
    {
        get => _currentStitch;
        set => SetProperty(ref _currentStitch, value);
    }

    public bool IsComplete
    {
        get => _isComplete;
        set => SetProperty(ref _isComplete, value);
    }

    public bool IsInProgress
    {
        get => _isInProgress;
        set => SetProperty(ref _isInProgress, value);
    }

    public double Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }
}
