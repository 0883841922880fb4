/*
 * Holds one navigation state inside App behind the INavigationProvider interface, so callers
 * asking the provider for the current state get whatever was last stored. The state is passed at
 * construction or assigned later through Set. Each Set replaces the previous value, and Get
 * returns it unchanged.
 */
using DryIoc;
using FFImageLoading;
using FFImageLoading.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Compatibility.Hosting;
using quasaBex.AdditionalResources;
using quasaBex.Overlays.ProjectInvitations.Models;
using quasaBex.Project;
using quasaBex.Project.Models;
using quasaBex.SewingAssistant.StateMachines.SewingStateMachine.States;
using quasaBex.ToolInjection.Model;
using quaviZo.Connections;
using quaviZo.Connections.MachineCommunication;
using quaviZo.Home;
using quaviZo.Overlays.AccountDeletion;
using quaviZo.Overlays.AccountDeletion.View;
using quaviZo.Overlays.AccountDeletion.ViewModel;
using quaviZo.Pages.Account;
using quaviZo.Pages.Account.View;
using quaviZo.Pages.TransferProject;
using quaviZo.Pages.TransferProject.ViewModel;
using quaviZo.Platforms.Services;
using quaviZo.Services.CloudCalculations;
using quaviZo.Sewing.Services.BleMessageExtension;
using quaviZo.StateMachines;
using quaviZo.StitchViewing.Model;
using quaviZo.VerticalList.Models;
using quaviZo.VerticalList.States;
using quaviZo.Views;

namespace quaviZo;

public partial class App
{
    private sealed class OwningNavigationProvider : INavigationProvider
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used and Set has not been called yet.
        /// </summary>
        private INavigationState _state;

        /// <summary>
        /// Leaves the state unset, so Get returns null until Set runs.
        /// </summary>
        public OwningNavigationProvider()
        {
        }

        public OwningNavigationProvider(INavigationState state)
        {
            _state = state;
        }

        public INavigationState Get()
        {
            return _state;
        }

        /// <summary>
        /// Overwrites any earlier state, and passing null clears it.
        /// </summary>
        public void Set(INavigationState state)
        {
            _state = state;
        }
    }
}
