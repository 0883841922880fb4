using System.CodeDom.Compiler;

namespace Cyvarix.Crafting.Views.Controls;

/// <summary>
/// Represents a content view that displays the project name when nothing is selected.
/// </summary> 
public partial class CraftingNoSelection : ContentView
{
    /// <summary>
    /// No default value is given, so ProjectName reads null until a value is set or bound.
    /// </summary>
    public static readonly BindableProperty ProjectNameProperty = BindableProperty.Create(
        nameof(ProjectName),
        typeof(string),
        typeof(CraftingNoSelection));

    /// <summary>
    /// Gets or sets the project name of the Crafting no selection.
    /// </summary> 
    public string ProjectName
    {
        get => (string)GetValue(ProjectNameProperty);
        set => SetValue(ProjectNameProperty, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CraftingNoSelection"/> class.
    /// </summary> 
    public CraftingNoSelection()
    {
        // Builds the heading and name labels declared in the XAML; must run before the view is
        // displayed.
        InitializeComponent();
    }
}
