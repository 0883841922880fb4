/*
 * Grid subclass whose constructor only loads its declared XAML layout.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class LearningDetailsView : Grid
{
	public LearningDetailsView()
	{
		InitializeComponent();
	}
}
