using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Maui.AppRating;
using System.Text.Json;
using UIKit;
using Microsoft.AppCenter.Crashes;
using quasaBex.Crafting.Service;
using quasaBex.Services.Controller;
using quasaBex.Services.Appearance;


namespace Cyvarix.Crafting.Views
{
    public partial class SubscriptionPage : ContentPage
    {
    }
}
