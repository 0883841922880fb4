/*
 * Builds the monitor page by loading its XAML-defined controls when the page is constructed.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;


namespace quasaBex.Monitor.Views;

public partial class MonitorPage : ContentPage
{
    public MonitorPage()
	{
        // Elements named in the XAML stay null until this call returns, so any code using them
        // must come after it.
        InitializeComponent();
    }
}
