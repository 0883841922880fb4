using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Dialogs;
using Cyvarix.Crafting.ViewModels.Palettes;
using Cyvarix.Crafting.ViewModels.Properties;
using Cyvarix.Crafting.ViewModels.Sliders;
using Microsoft.UI.Xaml.Input;
using quasaBex.Crafting.Document.Items;
using quasaBex.SewingAssistant.Devices;
using quasaBex.SewingAssistant.Partiture.Items;
using SkiaSharp;
using SkiaSharp.Views;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.ComponentModel.Design.Serialization;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.Pkcs;
using System.Text.Json;
using TextAlignment = Microsoft.UI.Xaml.TextAlignment;
using static Cyvarix.Crafting.MainPage;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{	    
}
