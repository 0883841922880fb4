/*
 * Builds a view showing the reset.png image from the assembly's embedded resources.
 */
using EmbroideryApp.Converters;

namespace EmbroideryApp.Views.NewConnection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewConnectionResetMachine : ContentView
{
	public NewConnectionResetMachine()
	{
		InitializeComponent();

		// The reset element exists only once InitializeComponent has built the XAML, so this must
		// come after it.
		reset.Source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName("EmbroideryApp.Assets.Images.reset.png");
	}
}
