// Stand-in for CommunityToolkit.Maui.Behaviors: behaviors take the attached view's BindingContext and
// forward its events to commands.
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Behaviors
{
	/// <summary>Keeps the behavior's BindingContext on the attached view's, unless it was set.</summary>
	public abstract class BaseBehavior<TView> : Behavior<TView> where TView : VisualElement
	{
		protected TView? View { get; private set; }

		protected override void OnAttachedTo(TView bindable)
		{
			base.OnAttachedTo(bindable);
			View = bindable;
			if (!IsSet(BindingContextProperty)) SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: bindable));
		}

		protected override void OnDetachingFrom(TView bindable)
		{
			base.OnDetachingFrom(bindable);
			View = null;
		}

		protected static void Run(ICommand? command, object? parameter)
		{
			if (command?.CanExecute(parameter) == true) command.Execute(parameter);
		}
	}

	/// <summary>Runs <see cref="Command"/> whenever the attached view raises the event named <see cref="EventName"/>.</summary>
	public class EventToCommandBehavior : BaseBehavior<VisualElement>
	{
		static readonly MethodInfo handlerMethod = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;
		EventInfo? eventInfo;
		Delegate? handler;

		public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior),
			propertyChanged: (b, _, _) => ((EventToCommandBehavior)b).Subscribe());
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
		public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

		public string? EventName { get => (string?)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
		public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public IValueConverter? EventArgsConverter { get => (IValueConverter?)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }

		protected override void OnAttachedTo(VisualElement bindable) { base.OnAttachedTo(bindable); Subscribe(); }
		protected override void OnDetachingFrom(VisualElement bindable) { Unsubscribe(); base.OnDetachingFrom(bindable); }

		void Subscribe()
		{
			Unsubscribe();
			if (View is null || string.IsNullOrWhiteSpace(EventName)) return;
			eventInfo = View.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: no event named {EventName} on {View.GetType().Name}");
			handler = handlerMethod.CreateDelegate(eventInfo.EventHandlerType!, this);
			eventInfo.AddEventHandler(View, handler);
		}

		void Unsubscribe()
		{
			if (eventInfo is not null && handler is not null && View is not null) eventInfo.RemoveEventHandler(View, handler);
			eventInfo = null;
			handler = null;
		}

		void OnEvent(object? sender, object? eventArgs) =>
			Run(Command, CommandParameter ?? EventArgsConverter?.Convert(eventArgs, typeof(object), null, null) ?? eventArgs);
	}

	/// <summary>Runs <see cref="Command"/> once the user has stopped typing for <see cref="StoppedTypingTimeThreshold"/> ms.</summary>
	public class UserStoppedTypingBehavior : BaseBehavior<InputView>
	{
		CancellationTokenSource? pending;

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UserStoppedTypingBehavior));
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(UserStoppedTypingBehavior));
		public static readonly BindableProperty StoppedTypingTimeThresholdProperty = BindableProperty.Create(nameof(StoppedTypingTimeThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 1000);
		public static readonly BindableProperty MinimumLengthThresholdProperty = BindableProperty.Create(nameof(MinimumLengthThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 0);
		public static readonly BindableProperty ShouldDismissKeyboardAutomaticallyProperty = BindableProperty.Create(nameof(ShouldDismissKeyboardAutomatically), typeof(bool), typeof(UserStoppedTypingBehavior), false);

		public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public int StoppedTypingTimeThreshold { get => (int)GetValue(StoppedTypingTimeThresholdProperty); set => SetValue(StoppedTypingTimeThresholdProperty, value); }
		public int MinimumLengthThreshold { get => (int)GetValue(MinimumLengthThresholdProperty); set => SetValue(MinimumLengthThresholdProperty, value); }
		public bool ShouldDismissKeyboardAutomatically { get => (bool)GetValue(ShouldDismissKeyboardAutomaticallyProperty); set => SetValue(ShouldDismissKeyboardAutomaticallyProperty, value); }

		protected override void OnAttachedTo(InputView bindable) { base.OnAttachedTo(bindable); bindable.TextChanged += OnTextChanged; }
		protected override void OnDetachingFrom(InputView bindable) { bindable.TextChanged -= OnTextChanged; pending?.Cancel(); base.OnDetachingFrom(bindable); }

		async void OnTextChanged(object? sender, TextChangedEventArgs e)
		{
			pending?.Cancel();
			var cts = pending = new CancellationTokenSource();
			try { await Task.Delay(StoppedTypingTimeThreshold, cts.Token); }
			catch (TaskCanceledException) { return; }
			var view = View;
			if (view is null || (e.NewTextValue?.Length ?? 0) < MinimumLengthThreshold) return;
			void fire()
			{
				if (ShouldDismissKeyboardAutomatically) view.Unfocus();
				Run(Command, CommandParameter ?? e.NewTextValue);
			}
			if (view.Dispatcher is { IsDispatchRequired: true } d) d.Dispatch(fire); else fire();
		}
	}

	/// <summary>Tints the attached image's icon; there is no platform image to recolour here, so it keeps the colour.</summary>
	public class IconTintColorBehavior : BaseBehavior<View>
	{
		public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));
		public Color? TintColor { get => (Color?)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
	}

	/// <summary>
	/// Runs <see cref="Command"/> when the attached view is tapped while enabled, and gives the view its
	/// default scale and opacity.
	/// </summary>
	public class TouchBehavior : BaseBehavior<VisualElement>
	{
		readonly TapGestureRecognizer tap = new();

		public TouchBehavior() => tap.Tapped += (_, _) => { if (IsEnabled) Run(Command, CommandParameter); };

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchBehavior));
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchBehavior));
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(TouchBehavior), true);
		public static readonly BindableProperty DefaultScaleProperty = BindableProperty.Create(nameof(DefaultScale), typeof(double), typeof(TouchBehavior), 1.0);
		/// <summary>
		/// PressedScale, PressedOpacity, the easings and DefaultAnimationDuration are stored but
		/// never applied in this stub. The toolkit's TouchBehavior animates the view to the pressed
		/// values while it is touched.
		/// </summary>
		public static readonly BindableProperty PressedScaleProperty = BindableProperty.Create(nameof(PressedScale), typeof(double), typeof(TouchBehavior), 1.0);
		public static readonly BindableProperty DefaultOpacityProperty = BindableProperty.Create(nameof(DefaultOpacity), typeof(double), typeof(TouchBehavior), 1.0);
		public static readonly BindableProperty PressedOpacityProperty = BindableProperty.Create(nameof(PressedOpacity), typeof(double), typeof(TouchBehavior), 1.0);
		public static readonly BindableProperty DefaultAnimationDurationProperty = BindableProperty.Create(nameof(DefaultAnimationDuration), typeof(int), typeof(TouchBehavior), 0);
		public static readonly BindableProperty DefaultAnimationEasingProperty = BindableProperty.Create(nameof(DefaultAnimationEasing), typeof(Easing), typeof(TouchBehavior));
		public static readonly BindableProperty PressedAnimationEasingProperty = BindableProperty.Create(nameof(PressedAnimationEasing), typeof(Easing), typeof(TouchBehavior));
		public static readonly BindableProperty ShouldMakeChildrenInputTransparentProperty = BindableProperty.Create(nameof(ShouldMakeChildrenInputTransparent), typeof(bool), typeof(TouchBehavior), true);

		public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public double DefaultScale { get => (double)GetValue(DefaultScaleProperty); set => SetValue(DefaultScaleProperty, value); }
		public double PressedScale { get => (double)GetValue(PressedScaleProperty); set => SetValue(PressedScaleProperty, value); }
		public double DefaultOpacity { get => (double)GetValue(DefaultOpacityProperty); set => SetValue(DefaultOpacityProperty, value); }
		public double PressedOpacity { get => (double)GetValue(PressedOpacityProperty); set => SetValue(PressedOpacityProperty, value); }
		public int DefaultAnimationDuration { get => (int)GetValue(DefaultAnimationDurationProperty); set => SetValue(DefaultAnimationDurationProperty, value); }
		public Easing? DefaultAnimationEasing { get => (Easing?)GetValue(DefaultAnimationEasingProperty); set => SetValue(DefaultAnimationEasingProperty, value); }
		public Easing? PressedAnimationEasing { get => (Easing?)GetValue(PressedAnimationEasingProperty); set => SetValue(PressedAnimationEasingProperty, value); }
		public bool ShouldMakeChildrenInputTransparent { get => (bool)GetValue(ShouldMakeChildrenInputTransparentProperty); set => SetValue(ShouldMakeChildrenInputTransparentProperty, value); }

		protected override void OnAttachedTo(VisualElement bindable)
		{
			base.OnAttachedTo(bindable);
			if (IsSet(DefaultScaleProperty)) bindable.Scale = DefaultScale;
			if (IsSet(DefaultOpacityProperty)) bindable.Opacity = DefaultOpacity;
			if (bindable is View v) v.GestureRecognizers.Add(tap);
			if (ShouldMakeChildrenInputTransparent && bindable is Layout layout)
				foreach (var child in layout.Children.OfType<VisualElement>()) child.InputTransparent = true;
		}

		protected override void OnDetachingFrom(VisualElement bindable)
		{
			if (bindable is View v) v.GestureRecognizers.Remove(tap);
			base.OnDetachingFrom(bindable);
		}
	}

	/// <summary>Status bar colour and style of a page; there is no status bar here to paint.</summary>
	public class StatusBarBehavior : BaseBehavior<Page>
	{
		public static readonly BindableProperty StatusBarColorProperty = BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);
		public static readonly BindableProperty StatusBarStyleProperty = BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);
		public Color StatusBarColor { get => (Color)GetValue(StatusBarColorProperty); set => SetValue(StatusBarColorProperty, value); }
		public StatusBarStyle StatusBarStyle { get => (StatusBarStyle)GetValue(StatusBarStyleProperty); set => SetValue(StatusBarStyleProperty, value); }
	}
}
