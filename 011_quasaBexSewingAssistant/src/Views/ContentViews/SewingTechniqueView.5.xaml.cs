using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace quasaBex.SewingAssistant.Views.ContentViews;

[System.Runtime.InteropServices.WindowsRuntime.GeneratedBindableCustomProperty()]
public partial class SewingTechniqueView : ContentView
{
    public SewingTechniqueView()
	{
		// The view binds to itself, so XAML bindings resolve against its own members; setting this
		// before InitializeComponent lets bindings see it on first load.
		BindingContext = this;
		InitializeComponent();
	}

    public event EventHandler<TechniqueTappedEventArgs>? TechniqueTapped;
}
