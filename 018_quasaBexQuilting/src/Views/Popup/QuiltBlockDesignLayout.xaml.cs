using CommunityToolkit.Mvvm.Input;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Extensions;
using quasaBex.Quilting.Localization;
using quasaBex.ZalvavikExceptions;
using System.Runtime.CompilerServices;

namespace quasaBex.Quilting.Views.Popup;

public partial class QuiltBlockDesignLayout : Mopups.Pages.PopupPage, IDisposable
{
    /// <summary>
    /// Set after InitializeComponent, so XAML bindings do not resolve against this property unless
    /// BindingContext is assigned elsewhere.
    /// </summary>
    public QuiltBlockDesignViewModel QuiltBlockDesignVM { get; set; }
    public QuiltBlockDesignLayout(QuiltBlockDesignViewModel quiltblockdesignvm)
    {
        InitializeComponent();

        QuiltBlockDesignVM = quiltblockdesignvm;

        // The handler is never detached, so the view model keeps this page alive as long as it
        // lives.
        QuiltBlockDesignVM.ClosePopupRequested += (sender, args) =>
        {
            Close();
        };

        this.Title = GetType().Name;
    }
    public void Close()
    {
        //Close when navigation back or popup cancel button is pressed:
        if (Navigation.ModalStack.Contains(this))
        {
            // Not awaited: Close returns before the popup is removed.
            Navigation.RemovePopupPageAsync(this);
        }
    }
}
