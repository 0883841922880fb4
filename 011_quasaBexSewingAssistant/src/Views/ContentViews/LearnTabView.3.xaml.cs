namespace quasaBex.SewingAssistant.Views.ContentViews;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.ContentViews;
using System.Reflection.Metadata;

public partial class LearnTabView : ContentView
{
public LearnTabView()
    {
        // Builds the controls declared in the XAML; named elements are unset before this.
        InitializeComponent();
    }
}
