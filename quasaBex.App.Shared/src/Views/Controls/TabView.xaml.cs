/*
 * A tab strip built on Border that holds a bindable list of OptionItem entries and a bindable
 * command; tapping a tab's Border passes that tab's OptionItem to the command.
 */
using System.Collections;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Models;
using static System.Net.Mime.MediaTypeNames;
using static Microsoft.Maui.Controls.GridItemsLayout;

namespace quasaBex.App.Shared.Views.Controls;

public partial class TabView:Border
{



    /// <summary>
    /// Bindable so a page can supply the tab entries through a binding; the value is registered as
    /// a plain IEnumerable.
    /// </summary>
    public static readonly BindableProperty TabItemsSourceProperty = BindableProperty.Create(
        nameof(TabItemsSource),
        typeof(IEnumerable),
        typeof(TabView));

    public IEnumerable<OptionItem> TabItemsSource
    {
        get => (IEnumerable<OptionItem>)GetValue(TabItemsSourceProperty);
        set => SetValue(TabItemsSourceProperty, value);
    }


    /// <summary>
    /// The command receives the tapped OptionItem as its parameter; if it is left unset, taps do
    /// nothing.
    /// </summary>
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command),
        typeof(IRelayCommand),
        typeof(TabView));

    public IRelayCommand Command
    {
        get => (IRelayCommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }


    public TabView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Acts only when the sender is a Border bound to an OptionItem, so taps with any other sender
    /// or binding context are ignored.
    /// </summary>
    private void TabItem_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border &&
            border.BindingContext is OptionItem option)
        {
            // 執行外部指令
            Command?.Execute(option);
        }
    }
}
