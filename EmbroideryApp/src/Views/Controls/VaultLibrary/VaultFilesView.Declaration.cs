using EmbroideryApp.ViewModels.ManageMachines;
using EmbroideryApp.ViewModels.VaultLibrary;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
}
