/*
 * Defines a bottom sheet view whose constructor only builds the layout declared in its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using The49.Maui.BottomSheet;
using Cyvarix.Crafting.ViewModels.Modals;

namespace Cyvarix.Crafting.Views;

public partial class QuickLinkBottomSheet : BottomSheet
{
    public QuickLinkBottomSheet()
	{
		InitializeComponent();
    }
}
