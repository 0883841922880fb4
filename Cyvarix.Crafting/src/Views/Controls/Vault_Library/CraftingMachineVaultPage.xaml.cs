/*
 * Shows a MAUI page whose view model comes through the constructor, keeps a typed reference
 * whenever the binding context changes, and on each appearance initializes the view model before
 * setting up the left vault.
 */
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Microsoft.Maui.Controls;
using System;

namespace Cyvarix.Crafting.Views.Controls.Vault_Library;

public partial class CraftingMachineVaultPage : ContentPage
{
    CraftingMachineVaultPageViewModel _viewModel;
    public CraftingMachineVaultPage(CraftingMachineVaultPageViewModel vm)
    {
        InitializeComponent();
        MemoryToolkit.Maui.TearDownBehavior.SetCascade(this, true);

        // Assigning the context runs OnBindingContextChanged, which fills _viewModel.
        BindingContext = vm;
    }
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        _viewModel = BindingContext as CraftingMachineVaultPageViewModel;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Initialization is awaited so the left vault is set up only after it completes, on every
        // appearance.
        await _viewModel.InitializeAsync();
        await _viewModel.SetUpLeftVault();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
