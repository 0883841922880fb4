/*
 * Displays a collection of techniques as a grid whose column count follows the collection's width,
 * and reports taps on items. Each size change recomputes the column count, and a tap on an item's
 * Border raises TechniqueTapped with the technique bound to it.
 */
namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
/// Carries the tapped technique to TechniqueTapped subscribers.
/// </summary>
public class TechniqueTappedEventArgs : EventArgs
{
    public Models.Technique Technique { get; }

    public TechniqueTappedEventArgs(Models.Technique technique)
    {
        Technique = technique;
    }
}

public partial class SewingTechniqueViewControl
{
    public event EventHandler<TechniqueTappedEventArgs>? TechniqueTapped;
    
    public static readonly BindableProperty TechniqueDetailsProperty =
        BindableProperty.Create(
            nameof(TechniqueDetails), 
            typeof(IEnumerable<Models.Technique>), 
            typeof(SewingTechniqueViewControl)
        );
    
    public IEnumerable<Models.Technique>? TechniqueDetails
    {
        get => (IEnumerable<Models.Technique>)GetValue(TechniqueDetailsProperty);
        set => SetValue(TechniqueDetailsProperty, value);
    }
    
    public static readonly BindableProperty SpanProperty =
        BindableProperty.Create(
            nameof(Span), 
            typeof(int), 
            typeof(SewingTechniqueViewControl),
            defaultValue: 2
        );
    
    public int Span
    {
        get => (int)GetValue(SpanProperty);
        set => SetValue(SpanProperty, value);
    }
    
    public SewingTechniqueViewControl()
    {
        InitializeComponent();
        
        // Columns are the width divided by 190, rounded, at least 1; width 500 gives 2.63, so 3
        // columns, and width 80 gives 0, raised to 1.
        sewingTechniqueCollection.SizeChanged += (_, _)
            => itemsLayout.Span = Math.Max(1, (int)Math.Round(sewingTechniqueCollection.Width / 190.0));
    }
    
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Taps on anything other than a Border bound to a Technique raise nothing.
        if (sender is Border { BindingContext: Models.Technique technique })
            TechniqueTapped?.Invoke(this, new TechniqueTappedEventArgs(technique));
    }
}
