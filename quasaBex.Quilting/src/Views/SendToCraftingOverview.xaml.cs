/*
 * Clears this page's state when it unloads by removing the MatDropDown items and detaching the
 * binding context.
 */
using CommunityToolkit.Maui.Core;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ViewModels;
using quasaBex.Quilting.Converters;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.Views;
using quasaBex.Quilting.Views.Controls;
using Mopups.Services;

namespace quasaBex.Quilting.Views;
public partial class SendToCraftingOverview : ContentPage
{
    private void SendToCraftingOverviewPage_Unloaded(object sender, EventArgs e)
    {
        MatDropDown.Items.Clear();
        // Setting BindingContext to null disconnects bindings that inherit this context from their
        // view model, so its values stop reaching these controls.
        BindingContext = null;
    }
}
