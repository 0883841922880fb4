using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared;
using quasaBex.App.Shared.ViewModels;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.ViewModels;
using CommunityToolkit.Maui.Views;
using quasaBex.SewingAssistant.Views.Controls;
using Newtonsoft.Json;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.ProjectReader;
using DesignPageResult = quasaBex.App.Shared.ViewModels.DesignPageResult;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace quasaBex.SewingAssistant.Views
{
    public partial class MachineListPage : BasePage, IDisposable
    {
    }
}
