using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Maui.AppRating;
using System.Text.Json;
#if IOS
using UIKit;
#endif
using Microsoft.AppCenter.Crashes;


namespace Cyvarix.Crafting.Views
{
    public partial class SubscriptionPage : ContentPage
    {
    }
}
