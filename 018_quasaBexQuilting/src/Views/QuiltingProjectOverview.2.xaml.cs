using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.ViewModels.Print;
using quasaBex.ViewModels.Quilting.Print;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace quasaBex.Quilting.Views;

public partial class QuiltingProjectOverview : ContentPage
{
    public QuiltingProjectOverview()
	{
		InitializeComponent();
        // Assigned after InitializeComponent, so the elements built from XAML exist and inherit
        // this binding context.
        BindingContext = Utils.service.GetService<QuiltingProjectOverviewViewModel>();
    }
}
