/*
 * A popup page lists quilt block designs and binds them to the view model passed to its
 * constructor. Tapping a tile sends the item bound to that tile to the view model's selection
 * command. Pointer enter and exit turn the item's hover flag on and off. When the view model
 * raises ClosePopupRequested, the page closes itself through Close. Dispose clears the binding
 * context.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Extensions;
using quasaBex.Quilting.Localization;
using System.Runtime.CompilerServices;
using Mopups.Services;

namespace quasaBex.Quilting.Views.Popup;

public partial class QuiltBlockDesignLayout : Mopups.Pages.PopupPage, IDisposable
{
    /// <summary>
    /// Set after InitializeComponent, together with BindingContext, so the XAML bindings resolve against it.
    /// </summary>
    public QuiltblockDesignViewModel QuiltBlockDesignVM { get; set; }
    public QuiltBlockDesignLayout(QuiltblockDesignViewModel quiltblockdesignvm)
    {
        InitializeComponent();

        BindingContext = QuiltBlockDesignVM = quiltblockdesignvm;

        QuiltBlockDesignVM.ClosePopupRequested += (sender, args) =>
        {
            Close();
        };

        this.Title = GetType().Name;
    }
    public void Close()
    {
        //Close when navigation back or popup cancel button is pressed:
        if (Mopups.Services.MopupService.Instance.PopupStack.Contains(this))
        {
            // This runs only while the page is still on the Mopups stack, so a second close
            // request does nothing.
            Navigation.RemovePopupPageAsync(this);
        }
    }

    /// <summary>A tapped tile selects its block design.</summary>
    private void QuiltBlock_Tapped(object sender, TappedEventArgs e)
    {
        // Taps from a sender whose binding context is not a QuiltBlockItem are ignored.
        if ((sender as BindableObject)?.BindingContext is QuiltBlockItem item)
            QuiltBlockDesignVM.SelectedQuiltItemCommand.Execute(item);
    }

    public void Dispose() => BindingContext = null;

    private void BlockDesign_PointerEntered(object sender, PointerEventArgs e)
    {
        // Only unselected items get the hover flag, but exiting clears it on any item.
        if ((sender as BindableObject)?.BindingContext is QuiltBlockItem { IsItemSelected: false } item)
            item.IsHovered = true;
    }

    private void BlockDesign_PointerExited(object sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is QuiltBlockItem item)
            item.IsHovered = false;
    }
}
