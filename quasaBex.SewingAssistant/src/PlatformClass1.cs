/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace quasaBex.SewingAssistant;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;

public class PlatformClass1
{

	public PlatformClass1()
	{

	}

}
