using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace EmbroideryApp.Views.NewConnection
{
    /// <summary>
    /// This class is part of Desktop-Code! Please do not remove it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewConnectionDesktopStart : ContentView
    {
        public NewConnectionDesktopStart()
        {
            // Builds the child controls from the compiled XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
