/*
 * Completion view whose OK button raises NavigateToSewingAssistant, leaving navigation to the
 * subscribing parent.
 */
using System;

namespace quasaBex.SewingAssistant.Views.ContentViews;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LearningCompleteView : ContentView
{
	public event EventHandler<EventArgs> NavigateToSewingAssistant;
	public LearningCompleteView()
	{
		InitializeComponent();
	}
	private void Ok_Clicked(object sender, EventArgs e)
	{
		// With no subscriber, the click does nothing.
		NavigateToSewingAssistant?.Invoke(this, EventArgs.Empty);
	}

}
