namespace quasaBex.SewingAssistant;

using Android.Webkit;
using Android.Widget;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;

public class PlatformClass1
{

	/// <summary>
	/// Holds no state; construction does nothing.
	/// </summary>
	public PlatformClass1()
	{

	}

}
