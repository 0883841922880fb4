using Microsoft.Maui.Controls;

namespace quaviZo;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
{
	private sealed partial class CallbackState
	{
		/// <summary>
		/// Does no initialization, but declaring it keeps parameterless construction available.
		/// </summary>
		public CallbackState()
		{
		}
	}
}
