/*
 * Code-behind for a XAML resource dictionary whose constructor loads the resources declared in its
 * markup.
 */
namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnTemplates : ResourceDictionary
{
	public LearnTemplates()
	{
		InitializeComponent();
	}
}
