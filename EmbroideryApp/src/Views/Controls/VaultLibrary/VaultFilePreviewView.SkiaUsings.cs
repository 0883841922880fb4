using EmbroideryApp.ViewModels.VaultLibrary;
using SkiaSharp;

#if WINDOWS
using SkiaSharp.Views.Windows;
#endif

namespace EmbroideryApp.Views.Controls.VaultLibrary
{
    public partial class VaultFilePreviewView : ContentView
    {
    }
}
