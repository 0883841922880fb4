/*
 * Builds a resource dictionary whose entries come from its paired XAML markup.
 */
namespace quasaBex.SewingAssistant.Resources.Themes;

public partial class LightTheme : ResourceDictionary
{
	public LightTheme()
	{
		// Without this call the dictionary stays empty.
		InitializeComponent();
	}
}
