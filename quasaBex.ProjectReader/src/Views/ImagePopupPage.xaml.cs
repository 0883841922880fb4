/*
 * Code-behind for the image popup page: it builds the XAML layout and binds it to the injected
 * view model.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using CommunityToolkit.Mvvm.Input;
using quasaBex.ProjectReader.ViewModels;

namespace quasaBex.ProjectReader.Views;

public partial class ImagePopupPage : ContentPage
{
    public ImagePopupPage(ImagePopupViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
