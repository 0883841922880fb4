using System;

namespace quasaBex.Quilting.Views;

/// <summary>
/// A ContentPage for the Sewing Vault.
/// </summary>
public partial class VaultScreenPage : ContentPage, IDisposable
{
    public VaultScreenPage(quasaBex.Quilting.ViewModels.VaultScreenPageViewModel viewModel) => BindingContext = viewModel;

    public void Dispose() => BindingContext = null;
}
