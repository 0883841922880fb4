// Stand-in for CommunityToolkit.Maui.Alerts: a snackbar has no screen here, so showing one records it and
// writes its text to the console.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts
{
	public class Snackbar
	{
		static readonly List<Snackbar> shown = new();

		/// <summary>The snackbars shown so far, oldest first.</summary>
		public static IReadOnlyList<Snackbar> Shown { get { lock (shown) return shown.ToArray(); } }

		public string Text { get; init; } = "";
		public Action? Action { get; init; }
		public string ActionButtonText { get; init; } = "OK";
		public TimeSpan Duration { get; init; }
		public SnackbarOptions VisualOptions { get; init; } = new();
		public IView? Anchor { get; init; }

		public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK", TimeSpan? duration = null,
			SnackbarOptions? visualOptions = null, IView? anchor = null) =>
			new() { Text = message, Action = action, ActionButtonText = actionButtonText, Duration = duration ?? TimeSpan.FromSeconds(3), VisualOptions = visualOptions ?? new(), Anchor = anchor };

		public Task Show(CancellationToken token = default)
		{
			token.ThrowIfCancellationRequested();
			lock (shown) shown.Add(this);
			Console.WriteLine($"[Snackbar] {Text}");
			return Task.CompletedTask;
		}
	}
}
