// Stand-in for CommunityToolkit.Maui.Layouts: StateContainer shows, in a layout, the state views whose
// StateView.StateKey equals its CurrentState, and the layout's own children when no state is set.
namespace CommunityToolkit.Maui.Layouts
{
	public static class StateContainer
	{
		public static readonly BindableProperty StateViewsProperty = BindableProperty.CreateAttached("StateViews", typeof(IList<View>), typeof(StateContainer), null,
			defaultValueCreator: _ => new List<View>());
		public static readonly BindableProperty CurrentStateProperty = BindableProperty.CreateAttached("CurrentState", typeof(string), typeof(StateContainer), null,
			propertyChanged: (b, _, n) => Apply(b as Layout, n as string));
		static readonly BindableProperty OwnChildrenProperty = BindableProperty.CreateAttached("OwnChildren", typeof(List<IView>), typeof(StateContainer), null);

		public static IList<View> GetStateViews(BindableObject b) => (IList<View>)b.GetValue(StateViewsProperty);
		public static void SetStateViews(BindableObject b, IList<View> value) => b.SetValue(StateViewsProperty, value);
		public static string? GetCurrentState(BindableObject b) => (string?)b.GetValue(CurrentStateProperty);
		public static void SetCurrentState(BindableObject b, string? value) => b.SetValue(CurrentStateProperty, value);

		static void Apply(Layout? layout, string? state)
		{
			if (layout is null) return;
			var own = (List<IView>?)layout.GetValue(OwnChildrenProperty);
			if (own is null) layout.SetValue(OwnChildrenProperty, own = layout.Children.ToList());
			var shown = string.IsNullOrEmpty(state) ? own
				: GetStateViews(layout).Where(v => string.Equals(StateView.GetStateKey(v), state, StringComparison.OrdinalIgnoreCase)).Cast<IView>().ToList();
			layout.Children.Clear();
			foreach (var v in shown) layout.Children.Add(v);
		}
	}

	public static class StateView
	{
		public static readonly BindableProperty StateKeyProperty = BindableProperty.CreateAttached("StateKey", typeof(string), typeof(StateView), null);
		public static string? GetStateKey(BindableObject b) => (string?)b.GetValue(StateKeyProperty);
		public static void SetStateKey(BindableObject b, string? value) => b.SetValue(StateKeyProperty, value);
	}
}
