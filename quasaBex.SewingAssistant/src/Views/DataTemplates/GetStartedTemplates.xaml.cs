/*
 * Code-behind whose constructor loads this resource dictionary's XAML.
 */
namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class GetStartedTemplates : ResourceDictionary
{
    public GetStartedTemplates()
    {
        InitializeComponent();
    }
}
