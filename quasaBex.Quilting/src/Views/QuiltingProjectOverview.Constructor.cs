/*
 * Sets up the project overview page by resolving its view model and giving each of three bindable
 * layouts an item template.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.ViewModels.Print;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace quasaBex.Quilting.Views;

public partial class QuiltingProjectOverview : ContentPage
{
    public QuiltingProjectOverview()
	{
		// Must run first, because it creates the XAML-named layouts that the template calls below
		// use.
		InitializeComponent();
        BindingContext = Utils.service.GetService<QuiltingProjectOverviewViewModel>();
        BindableLayout.SetItemTemplate(LayoutTabs, new DataTemplate(CreateLayoutTabButton));
        BindableLayout.SetItemTemplate(SubLayoutTabs, LoadDataTemplate());
        // The template builder is given this page, and its LoadDataTemplate method is the factory
        // for each item.
        BindableLayout.SetItemTemplate(BlockInstructionsLayout, new DataTemplate(new BlockInstructionTemplate(this).LoadDataTemplate));
    }
}
