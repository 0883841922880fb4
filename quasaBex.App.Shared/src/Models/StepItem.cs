using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.App.Shared.Models;

/// <summary>
/// One step shown by StepProgressView.
/// </summary>
public partial class StepItem : ObservableObject
{
    /// <summary>
    /// Each field gets a generated property, such as Title, that raises PropertyChanged. Number is
    /// text, not an integer.
    /// </summary>
    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private string _number;

    [ObservableProperty]
    private bool _isCompleted;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isLastStep;
}
