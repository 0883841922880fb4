using Microsoft.Maui.Graphics;
using SharpHook.Data;
using System.Text.Json;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.Core;
using quasaBex.Core.Geometry;
using quasaBex.SewingMachines;
using quasaBex.SewingMachines.Models;
using quasaBex.SharedNative;
using quasaBex.UI.Abstractions.Enums;
using quasaBex.UI.Abstractions.Models;
using quasaBex;
using quasaBex.UI.Abstractions;
using quasaBex.UI.Core;
using quasaBex.UI.Widgets.Base;
using Plugin.Maui.AppRating;
using SkiaSharp.Views.Maui;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using GestureStatus = Microsoft.Maui.Controls.GestureStatus;
using PanGestureRecognizer = Microsoft.Maui.Controls.PanGestureRecognizer;
using PinchGestureUpdatedEventArgs = Microsoft.Maui.Controls.PinchGestureUpdatedEventArgs;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using quasaBex.Crafting.Document.Models;
using Microsoft.Maui.ApplicationModel;
using Cyvarix.Crafting.ViewModels.Modals;
using Plugin.Maui.AppRating.Interfaces;
using SkiaSharp;
using quasaBex.SewingMachines.Brother.Models.LabelProviders;
using CommunityToolkit.Maui.Alerts;
using Cyvarix.Crafting.Models;
using CommunityToolkit.Maui.Storage;
using quasaBex.SewingMachines.Brother.Models;
using quasaBex.UpdaterServices;
using Cyvarix.Crafting.Actors.Base;
using Cyvarix.Crafting.Await;
using quasaBex.Core.Device;
using quasaBex.SewingMachines.Bernina.Models;
using Cyvarix.Crafting.VMs.Modals;
using Mopups.PreloadPages;
using quasaBex.Crafting.Document;
using quasaBex.SewingAssistant.ApiTasks;
using Cyvarix.Crafting.Actors;
using MR.Gestures;
using quasaBex.SharedNative.FontElements;
using quasaBex.SewingMachines.Devices;
using quasaBex.SewingMachines.Elna.Models;
using quasaBex.SewingMachines.Elna.Models.LabelProviders;
using quasaBex.UI.Layers;
using quasaBex.UI.Layers.Abstracts;
using Mopups.Services;
using Cyvarix.Crafting.Services.Menus;
using quasaBex.SharedNative.Util;
using Cyvarix.Crafting.Managers;
using Cyvarix.Crafting.Repositories;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Xaml;
using Cyvarix.Crafting.ViewModels.Asses;
using Cyvarix.Crafting.ViewModels.Dialogs;
using quasaBex.Crafting.Document.Models.Widgets;
using SharpHook;
using quasaBex.SewingMachines.Janome.Models.LabelProviders;
using quasaBex.SewingMachines.Juki.Models.LabelProviders;
using quasaBex.SewingMachines.Pfaff.Models.LabelProviders;
using Cyvarix.Crafting.ViewModels.Patterns;
using CommunityToolkit.Maui.ImageSources;
using ColorPicker;
using Cyvarix.Crafting.Helpers;
using Cyvarix.Crafting.Services;
using Svg.Skia;
using quasaBex.Crafting.Document.Models.Options;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : Microsoft.Maui.Controls.ContentPage, ITouchCanvasViewHandlerDelegate
{
    private sealed partial class CapturedState
    {
        /// <summary>
        /// This constructor is declared explicitly so CapturedState keeps a public parameterless
        /// constructor even if another part of the partial class adds one with parameters, because
        /// C# only supplies the default constructor when none is written. Field initializers from
        /// every part of the class still run before this empty body.
        /// </summary>
        public CapturedState()
        {
        }
    }
}
