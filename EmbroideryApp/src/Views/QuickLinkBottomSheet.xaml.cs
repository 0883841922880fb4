/*
 * A bottom sheet whose constructor only loads its XAML-defined content.
 */
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views;

public partial class QuickLinkBottomSheet : The49.Maui.BottomSheet.BottomSheet
{
    public QuickLinkBottomSheet()
    {
        InitializeComponent();
    }
}
