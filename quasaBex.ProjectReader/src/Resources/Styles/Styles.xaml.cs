/*
 * Code-behind for a resource dictionary; its constructor calls InitializeComponent to load the
 * resources declared in XAML.
 */
namespace quasaBex.ProjectReader.Resources.Styles;

public partial class Styles : ResourceDictionary
{
	public Styles()
	{
		InitializeComponent();
	}
}
