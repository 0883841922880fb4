using System.Runtime.CompilerServices;
using Cyvarix.Crafting.Models.WhatsNew;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Views;

public partial class WhatsNewPopupPage : ContentPage
{
}
