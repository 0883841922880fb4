using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using System;
using CommunityToolkit.Mvvm.Input;
#if WINDOWS
using Cyvarix.Crafting.Platforms.Windows.Shortcut;
using static quasaBex.App.Shared.WindowsMethods;
#endif
using quasaBex.App.Shared.Constants;
#if MACCATALYST
using Cyvarix.Crafting.Platforms.MacCatalyst.Shortcut;
#endif

namespace Cyvarix.Crafting.Views.InsertImageWizard;

public partial class InsertImageMainOptions : ContentView
{
    public InsertImageMainOptions()
    {
        this.InitializeComponent();
        this.Loaded += this.InsertImageMainOptions_Loaded;
    }

    private void InsertImageMainOptions_Loaded(object sender, EventArgs e)
    {
    }
}
