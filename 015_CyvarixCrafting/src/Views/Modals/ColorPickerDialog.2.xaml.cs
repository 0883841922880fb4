using Cyvarix.Crafting.AppResources;
using Cyvarix.Crafting.AppResources.Static;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Logging;
using Cyvarix.Crafting.Services.MachineService.Common;
using Cyvarix.Crafting.Services.MachineService.Common.Combination;
using Cyvarix.Crafting.Services.RuleEngine;
using Cyvarix.Crafting.ViewModels.Editor;
using Cyvarix.Crafting.ViewModels.Files;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.UI.Windowing;
using Mopups.Interfaces;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using System.Runtime.CompilerServices;
using Windows.Graphics;
#if WINDOWS
using WinRT;
#endif

namespace Cyvarix.Crafting.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerDialog : PopupPage, IGenericViewModel<ColorPickerDialogViewModel>
    { }
}
