namespace quaviZo;

using CommunityToolkit.Maui;
using DryIoc;
using FFImageLoading.Maui;
using quasaBex.DesignPlacement;
using quasaBex.Monitor;
using quasaBex.PhotoStitch;
using quasaBex.ProjectReader;
using quasaBex.QR;
using quasaBex.Quilting;
using quasaBex.SewingAssistant;
using quaviZo.Views;
#if WINDOWS
using Window = global::Microsoft.UI.Xaml.Window;
#endif

public partial class App
{
    private sealed partial class StartupHelper
	{
		/// <summary>
		/// Declaring this parameterless constructor explicitly keeps it available even if another
		/// constructor is added, since C# then stops supplying a default one.
		/// </summary>
		public StartupHelper()
		{
		}
	}
}
