using quasaBex.Quilting.Enums;

namespace quasaBex.Quilting.Services.Popup;

/// <summary>The settings popup was confirmed: apply its changes.</summary>
public class CloseReclose { }

/// <summary>The settings popup asked for a preview: open it again afterwards.</summary>
public class CloseReopen { }

/// <summary>
/// The canvas popups, shown as dialogs of the current page: the title and the entries named by their keys.
/// </summary>
public static class PopupNavigationExtensions
{
	/// <summary>
	/// Picks the top modal page first, then the last page of the navigation stack, then the first
	/// window's page. When all three are missing it returns null, and every Display call below then
	/// throws NullReferenceException.
	/// </summary>
	static Page CurrentPage(INavigation navigation) =>
		navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault() ?? Application.Current?.Windows.FirstOrDefault()?.Page;

	static async Task<object> ShowSettingsAsync(INavigation navigation, object title, List<LanguageKey> keys)
	{
		// The message lists the keys by their enum names. The sheet has Cancel as its cancel
		// button, no destructive button, and Apply and Preview as choices.
		var answer = await CurrentPage(navigation).DisplayActionSheet($"{title}: {string.Join(", ", keys)}", LanguageKey.Cancel.ToString(), null,
			LanguageKey.Apply.ToString(), LanguageKey.Preview.ToString());
		// The answer is matched by its text. Apply maps to CloseReclose, Preview to CloseReopen,
		// and Cancel or dismissing the sheet to null.
		return answer == LanguageKey.Apply.ToString() ? new CloseReclose() : answer == LanguageKey.Preview.ToString() ? new CloseReopen() : null;
	}

	/// <summary>
	/// The four settings popups share one sheet and differ only by the title and keys they pass.
	/// </summary>
	public static Task<object> ShowBlockSizeSliderPopupAsync(this INavigation navigation, object title, List<LanguageKey> keys) => ShowSettingsAsync(navigation, title, keys);
	public static Task<object> ShowBorderSashingPopupAsync(this INavigation navigation, object title, List<LanguageKey> keys) => ShowSettingsAsync(navigation, title, keys);
	public static Task<object> ShowSashingWidthPopupAsync(this INavigation navigation, object title, List<LanguageKey> keys) => ShowSettingsAsync(navigation, title, keys);
	public static Task<object> ShowBorderWidthPopupAsync(this INavigation navigation, object title, List<LanguageKey> keys) => ShowSettingsAsync(navigation, title, keys);

	/// <summary>
	/// Resolves to null when the prompt is cancelled.
	/// </summary>
	public static Task<string> ShowPromptPopupAsync(this INavigation navigation, LanguageKey title, string text) =>
		CurrentPage(navigation).DisplayPromptAsync(title.ToString(), null, initialValue: text);

	public static Task<bool> ShowReAcceptCancelPopupAsync(this INavigation navigation, LanguageKey title, LanguageKey message, LanguageKey accept, LanguageKey cancel) =>
		CurrentPage(navigation).DisplayAlert(title.ToString(), message.ToString(), accept.ToString(), cancel.ToString());

	public static Task<bool> ShowAcceptPopupForSubscriptionAsync(this INavigation navigation, LanguageKey title, LanguageKey free, LanguageKey plans, LanguageKey message,
		LanguageKey subscriptionText, LanguageKey plansText, LanguageKey freeText, LanguageKey cancel, LanguageKey restore) =>
		CurrentPage(navigation).DisplayAlert(title.ToString(), message.ToString(), plans.ToString(), cancel.ToString());

	/// <summary>Leaves the current page.</summary>
	public static Task Lookahead(this INavigation navigation, bool animated) => navigation.PopAsync(animated);
}
