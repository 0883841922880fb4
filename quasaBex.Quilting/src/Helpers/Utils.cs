namespace quasaBex.Quilting.Helpers;

public static class Utils
{
	/// <summary>The app's service provider.</summary>
	public static IServiceProvider service => Application.Current?.Handler?.MauiContext?.Services;
}
