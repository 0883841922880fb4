/*
 * A MAUI content view with no logic of its own; its layout comes from the paired XAML markup.
 */
using Microsoft.Maui.Controls;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;
using System.Runtime.CompilerServices;

namespace quasaBex.Quilting.Views.Quilt {
    public partial class RecentQuiltPreview : ContentView {
        public RecentQuiltPreview() {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
