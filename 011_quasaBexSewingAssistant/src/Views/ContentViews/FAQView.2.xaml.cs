using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class FAQView : ContentView
{
}
