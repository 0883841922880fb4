/*
 * Code-behind for a XAML resource dictionary; the constructor loads its markup.
 */
namespace quasaBex.SewingAssistant.Resources.Values;

public partial class Values : ResourceDictionary
{
	public Values()
	{
		InitializeComponent();
	}
}
