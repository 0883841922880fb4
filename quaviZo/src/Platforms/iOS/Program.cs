using UIKit;

namespace quaviZo;

/// <summary>
/// Entry point for Mac Catalyst; UIApplication.Main never returns and runs the app loop with
/// AppDelegate.
/// </summary>
public class Program
{
	// This is the main entry point of the application.
	static void Main(string[] args) => UIApplication.Main(args, null, typeof(AppDelegate));
}
