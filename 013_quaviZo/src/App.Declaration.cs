using CommunityToolkit.Maui.Core;
using quaviZo.Interfaces;
using myConfiguration;
using quaviZo.Services;
using quaviZo.Helpers.Logging;
using quaviZo.Services.Battery;
using quaviZo.Services.Connection;
using quaviZo.Services.Encoding;
using quaviZo.Services.FileSystem;
using quaviZo.Services.png;
using quaviZo.Services.Power;
using quaviZo.Services.Transient;
using quaviZo.Services.QA;
using quaviZo.Services.Szene;
using quaviZo.Services.Szene.Backup;
using quaviZo.Services.USB;
using quaviZo.Services.History;
using quaviZo.ViewModels;
using quaviZo.Views;
using quaviZo.Views.SceneLoaded;
using quaviZo.Views.SceneStartup;
using quaviZo.Views.QA;
using SewnetAppMaui.Pages.Language;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.PlatformConfiguration;
using DryIoc;
using ZXing.Net.Maui;
using Plugin.Maui.AppRating;
using quaviZo.Structs;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using quaviZo.Messages;
using quaviZo.Services.ConfigService;
using quaviZo.Settings.WebServices;
using quaviZo.Controls.CustomViews;

namespace quaviZo;
#pragma warning disable CA1416
#pragma warning disable CA1416, CA1422

public partial class App : Application
{
}
