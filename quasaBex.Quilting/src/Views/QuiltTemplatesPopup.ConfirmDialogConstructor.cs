/*
 * Constructs the templates popup from a confirmation dialog view model, loading its XAML-defined
 * controls.
 */
using System;
using quasaBex.App.Shared.ViewModels.Popup;
using Mopups.Pages;

namespace quasaBex.Quilting.Views;

public partial class QuiltTemplatesPopup : PopupPage, IDisposable
{
  public QuiltTemplatesPopup(ConfirmDialogViewModel vm)
  {
    InitializeComponent();
  }
}
