using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views.Controls;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace quasaBex.SewingAssistant.Views.ContentViews;

#if WINDOWS
[System.Runtime.InteropServices.WindowsRuntime.GeneratedBindableCustomProperty()]
#endif
public partial class SewingTechniqueView : ContentView
{
    public event EventHandler<TechniqueTappedEventArgs>? TechniqueTapped;
}
