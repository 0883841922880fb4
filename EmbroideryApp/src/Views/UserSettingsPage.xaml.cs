/*
 * Hosts the user settings screen and passes its work to UserSettingsPageViewModel. The view model
 * given to the constructor becomes the binding context, and the binding-context override copies it
 * into a field. Each time the page appears, the view model is initialised asynchronously and then
 * the settings view event is raised.
 */
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Popups;
using EmbroideryApp.Resources;
using EmbroideryApp.Services;
using EmbroideryApp.Services.Auth;
using EmbroideryApp.Services.Machine;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Services.Http;
using quasaBex.Helpers;
using quasaBex.Services;
using EmbroideryApp.NavigationParameter;
using ColorPicker.Maui;
using quasaBex.SewnetDesigner.Singleton;
using EmbroideryApp.Services.Sewing;
using quasaBex.App.Shared.Models;
using Microsoft.Maui.Controls.Platform;
using CommunityToolkit.Maui.Views;
using System.Drawing;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Mopups.Services;
using Microsoft.Maui.Platform;
using Mopups.Pages;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Models.Machine;
using EmbroideryApp.Services.Http.YarnSwipe;
using System.Web;
using Mopups.Interfaces;
using Mopups.Events;
using Microsoft.Maui.Animations;
using Mopups.Animations;
using static Microsoft.Maui.ApplicationModel.Permissions;
using CommunityToolkit.Maui.Alerts;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.ApplicationModel.Communication;
using quasaBex.Helpers.Statistics;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using quasaBex.Crafting.Custom.Values;
using EmbroideryApp.Services.Http.SupportWebsite.History;
using EmbroideryApp.Models.SupportWebsite.History;
using View = Microsoft.Maui.Controls.View;
using Size = Microsoft.Maui.Graphics.Size;
using Rectangle = Microsoft.Maui.Graphics.Rect;
using Color = Microsoft.Maui.Graphics.Color;
using EmbroideryApp.Helpers;
using System.Security.Cryptography;
using static EmbroideryApp.Popups.ProcessPopup;
using System.Text.Json;
using System.Text.Json.Nodes;
using Mopups.Hosting;
using EmbroideryApp.Helpers.Analytics;
using ZeroConf;
using EmbroideryApp.Exporters;
using SkiaSharp;
using EmbroideryApp.ViewModels.Emails;
using CommunityToolkit.Maui.ApplicationModel;
using EmbroideryApp.Services.Http.Auth;


namespace EmbroideryApp.Views;

public partial class UserSettingsPage : ContentPage
{

	/// <summary>
	/// Set only in OnBindingContextChanged, and null whenever the binding context is anything other
	/// than a UserSettingsPageViewModel.
	/// </summary>
	UserSettingsPageViewModel _viewModel;

	public UserSettingsPage(UserSettingsPageViewModel vm)
	{	
		InitializeComponent();
        // Assigning the binding context fires OnBindingContextChanged, which fills _viewModel, so
        // the constructor never writes the field itself.
        BindingContext = vm;
	}

	protected override void OnBindingContextChanged()
	{
        base.OnBindingContextChanged();

		_viewModel = BindingContext as UserSettingsPageViewModel;
	}

	protected async override void OnAppearing()
	{
		base.OnAppearing();
        // This runs on every appearance, not only the first, and the view event is raised only
        // after InitializeAsync completes. Because the method is async void, an exception here is
        // not returned to any caller.
        await _viewModel.InitializeAsync();
        _viewModel.TriggerUserSettingsViewEvent();
    }
}
