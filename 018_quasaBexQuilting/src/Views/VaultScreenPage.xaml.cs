using System;

namespace quasaBex.Quilting.Views;

/// <summary>
/// A ContentPage for the Sewing Vault.
/// </summary>
public partial class VaultScreenPage : ContentPage, IDisposable
{
}
