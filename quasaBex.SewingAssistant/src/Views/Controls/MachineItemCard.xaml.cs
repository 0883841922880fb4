/*
 * Reusable card control that shows a machine's image, manufacturer and name with an active
 * indicator, and exposes each of these as a bindable property so a parent can bind to them. The
 * stroke property is copied straight onto the named border, while the markup bindings read the
 * other properties. A tap raises the card's own Tapped event first and then the static
 * MachineItemTapped event, which carries the card's BindingContext as a machine. Dispose detaches
 * the tap handler from the border's recognizers, clears the triggers and the binding context, and
 * is guarded so it runs only once.
 */
using quasaBex.App.Shared.Enums;
using System;
using System.Linq;
using System.Windows.Input;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class MachineItemCard : ContentView, IDisposable
{
    public static readonly BindableProperty ImgSourceProperty = BindableProperty.Create(nameof(ImgSource), typeof(string), typeof(MachineItemCard), defaultValue: string.Empty);
    public static readonly BindableProperty ManufacturerProperty = BindableProperty.Create(nameof(Manufacturer), typeof(string), typeof(MachineItemCard), defaultValue: string.Empty);
    public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(MachineItemCard), defaultValue: string.Empty);
    /// <summary>
    /// The indicator is shown by default, and IsActive starts false, so a card stays inactive until
    /// it is bound or set.
    /// </summary>
    public static readonly BindableProperty IsActiveIndicatorVisibleProperty = BindableProperty.Create(nameof(IsActiveIndicatorVisible), typeof(bool), typeof(MachineItemCard), defaultValue: true);
    public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(MachineItemCard), defaultValue: false);
    public static readonly BindableProperty CardTappedCommandProperty = BindableProperty.Create(nameof(CardTappedCommand), typeof(ICommand), typeof(MachineItemCard));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MachineItemCard));
    /// <summary>
    /// The callback copies each new brush onto cardBorder. BindableProperty does not invoke it for
    /// the default value, so this callback never pushes the white default to the border.
    /// </summary>
    public static readonly BindableProperty CardStrokeProperty = BindableProperty.Create(nameof(CardStroke), typeof(Brush), typeof(MachineItemCard), defaultValue: Brush.White, propertyChanged: (bindable, oldValue, newValue) =>
    {
        var card = (MachineItemCard)bindable;
        card.cardBorder.Stroke = (Brush)newValue;
    });

    public event EventHandler<TappedEventArgs> Tapped;

    /// <summary>Raised by every card when it is tapped, with the card's machine.</summary>
    public static event EventHandler<Models.Machine> MachineItemTapped;

    /// <summary>
    /// Set at the end of Dispose, so a second call returns immediately.
    /// </summary>
    bool _disposed;

    public string ImgSource
    {
        get => (string)GetValue(ImgSourceProperty);
        set => SetValue(ImgSourceProperty, value);
    }

    public string Manufacturer
    {
        get => (string)GetValue(ManufacturerProperty);
        set => SetValue(ManufacturerProperty, value);
    }

    public string Name
    {
        get => (string)GetValue(NameProperty);
        set => SetValue(NameProperty, value);
    }

    public bool IsActiveIndicatorVisible
    {
        get => (bool)GetValue(IsActiveIndicatorVisibleProperty);
        set => SetValue(IsActiveIndicatorVisibleProperty, value);
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public ICommand CardTappedCommand
    {
        get => (ICommand)GetValue(CardTappedCommandProperty);
        set => SetValue(CardTappedCommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public Microsoft.Maui.Controls.Brush CardStroke
    {
        get => (Microsoft.Maui.Controls.Brush)GetValue(CardStrokeProperty);
        set => SetValue(CardStrokeProperty, value);
    }

    private void MachineItemCard_Tapped(object? sender, TappedEventArgs e)
    {
        Tapped?.Invoke(this, e);
        // Static subscribers get the card as sender, and get null when BindingContext is not a
        // Models.Machine.
        MachineItemTapped?.Invoke(this, BindingContext as Models.Machine);
    }

    public MachineItemCard()
    {
        InitializeComponent();
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        // Only TapGestureRecognizer instances on the border are unhooked; any other recognizers
        // stay attached.
        foreach (var tapRecognizer in cardBorder.GestureRecognizers.OfType<TapGestureRecognizer>())
        {
            tapRecognizer.Tapped -= MachineItemCard_Tapped;
        }

        cardBorder.Triggers.Clear();
        selectedIndicator.Triggers.Clear();
        // After this, bindings inside the card no longer resolve against the old machine.
        BindingContext = null;

        _disposed = true;
    }
}
