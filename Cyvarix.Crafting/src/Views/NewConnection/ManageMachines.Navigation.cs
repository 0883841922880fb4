/*
 * Takes a string navigation parameter as the old IP and stores it on the view model as OldIp; any
 * other parameter type is ignored, and leaving the page does nothing.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class ManageMachines : ContentPage, INavigationParameterReceiver, INavigatedFrom
{
    public void ReceiveNavigationParameters(object parameters)
    {
        if (parameters is string oldIp)
        {
            _viewModel.OldIp = oldIp;
        }
    }

    public void OnNavigatedFrom()
    {
    }

#region stuff
    #endregion
}
