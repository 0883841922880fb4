/*
 * Code-behind for a resource dictionary, loading its XAML-defined resources on construction.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace quasaBex.ProjectReader.Resources.Values;

public partial class Values : ResourceDictionary
{
	public Values()
	{
		InitializeComponent();
	}
}
