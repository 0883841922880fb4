using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using CommunityToolkit.Maui.Views;
using EmbroideryApp.Pages.Mopups;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.NewConnection;

public partial class ManageMachines : ContentPage, INavigationParameterReceiver, quasaBex.App.Shared.Services.INavigatedFrom
{
}
