using EmbroideryApp.ViewModels.Vault_Library;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class VaultFilePreviewView : ContentView
{
}
