using Microsoft.Maui.Graphics.Platform;
using quasaBex.Common.Models.DTO;
using quasaBex.SewingAssistant.Events;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Popups;

namespace quasaBex.SewingAssistant.Views.ContentViews;
public partial class AdvancedFeatureCategoryView : ContentView
{
}
