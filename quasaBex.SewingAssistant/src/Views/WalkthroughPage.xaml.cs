/*
 * Page that loads its XAML layout and binds it to the walkthrough view model passed to its
 * constructor.
 */
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class WalkthroughPage : BasePage
{
	public WalkthroughPage(WalkthroughViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}
}
