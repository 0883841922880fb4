using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Styles;
using Cyvarix.Crafting.Styles.Colors;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.NewConnection;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Services;
using quasaBex.Crafting.Document;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class ManageMachines : ContentPage, INavigationParameterReceiver, INavigatedFrom
{
    /// <summary>
    /// Only a string parameter is taken as the previous address; any other value is ignored and
    /// OldIp keeps its value.
    /// </summary>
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
    /// <summary>
    /// Null when the BindingContext is not a ManageMachinesViewModel, so members that dereference
    /// it assume that binding is set.
    /// </summary>
    private ManageMachinesViewModel? _viewModel => BindingContext as ManageMachinesViewModel;
    #endregion
}
