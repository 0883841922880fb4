using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.CustomViews;
using quasaBex.SewingAssistant.Models;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Resources.Strings;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Behaviors;
using quasaBex.App.Shared.Models;
using CommunityToolkit.Maui.Converters;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingTechniqueView : ContentView
{
    public SewingTechniqueView()
    {
        // Builds the XAML tree. Named elements like carousel are null before this, and no
        // BindingContext is set here.
        InitializeComponent();
    }
}
