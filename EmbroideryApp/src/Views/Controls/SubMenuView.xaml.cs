/*
 * Frame control whose constructor only builds the layout declared in its XAML.
 */
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using quasaBex.App.Shared.Enums;

namespace EmbroideryApp.Views.Controls;

public partial class SubMenuView : Frame
{
    public SubMenuView()
    {
        InitializeComponent();
    }
}
