/*
 * Abstract base for tappable icon buttons built from a Frame and sets of Labels that subclasses
 * supply. Bindable properties push their changes into those Labels: glyph and glyph size go to
 * every icon Label, while IsActive, IsAvailable and palette updates from AppColors all end in
 * UpdateColors. A tap raises Clicked first, then runs Command with CommandParam only when a
 * command is set and IsAvailable is true. Subclasses must have their controls ready whenever a
 * property changes, since the change handlers read them at once.
 */
using CommunityToolkit.Maui.Extensions;
using quasaBex.App.Shared.Models;
using System.Windows.Input;

namespace Cyvarix.Crafting.Views.Controls;

public abstract class EmbIconButtonBase : ContentView
{
	public EmbIconButtonBase()
	{
		// Repaints on every palette change while on screen, so an active button follows the new
		// theme; on coming back it repaints for the changes it missed. The event argument is not used.
		Loaded += (_, _) =>
		{
			// Loaded is raised again whenever a handler is added later, so this one never subscribes twice.
			AppColors.AppColorsIsUpdated -= OnAppColorsUpdated;
			AppColors.AppColorsIsUpdated += OnAppColorsUpdated;
			UpdateColors();
		};
		// AppColors is static, so its event would otherwise keep a reference to a button that has
		// left the screen.
		Unloaded += (_, _) => AppColors.AppColorsIsUpdated -= OnAppColorsUpdated;
	}

	void OnAppColorsUpdated(int _) => UpdateColors();

	#region UI Update

	protected abstract IEnumerable<Label> FontImageSources { get; }

	protected abstract IEnumerable<Label> LabelCtrls { get; }

	protected abstract Frame _frame { get; }


	/// <summary>
	/// Only the active state is painted here; when IsActive is false nothing is written, so the
	/// Frame and Labels keep their current colors unless an override handles that case.
	/// </summary>
	protected virtual void UpdateColors()
	{
		if (IsActive)
		{
			_frame.BorderColor = AppColors.PanelButtonBorder;
			_frame.BackgroundColor = AppColors.PanelButtonPressedBackground;

			foreach (var s in this.FontImageSources)
			{
				s.TextColor = AppColors.PanelButtonPressedText;
			}
			foreach (var l in this.LabelCtrls)
			{
				l.TextColor = AppColors.PanelButtonPressedText;
			}
		}
	}

	protected override void OnParentSet()
	{
		base.OnParentSet();

		// The recognizer is attached to Content, so a subclass must have set Content by the time
		// the parent is set.
		Content.GestureRecognizers.Add(new TapGestureRecognizer()
		{
			Command = new Command(() =>
			{
				this.InvokeClicked();

				// Clicked has already fired at this point even when IsAvailable is false; only the
				// command is gated.
				if (this.Command is not null && this.IsAvailable)
					this.Command.Execute(this.CommandParam);

				return;

			}),
		});
	}



	protected void UpdateFontIconsGlyph()
	{
		var glyph = this.FontIconsGlyph;
		foreach (var source in this.FontImageSources)
		{
			source.Text = glyph;
		}
	}


	#endregion

	#region FontIconsGlyph

	/// <summary>
	/// The change callback does not run for the default value, so icon Labels keep their own Text
	/// until a glyph is assigned.
	/// </summary>
	public static readonly BindableProperty FontIconsGlyphProperty = BindableProperty.Create(nameof(FontIconsGlyph), typeof(string), typeof(EmbIconButtonBase),
		"�",
		BindingMode.TwoWay,
		propertyChanged: (obj, _, val) =>
		{
			var thiss = (obj as EmbIconButtonBase)!;
			thiss.UpdateFontIconsGlyph();
		});


	public string FontIconsGlyph
	{
		get => (string)this.GetValue(FontIconsGlyphProperty);
		set => this.SetValue(FontIconsGlyphProperty, value);
	}
	#endregion

	#region IsActive

	public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(EmbIconButtonBase),
		null,
		BindingMode.TwoWay,
		propertyChanged: (obj, _, val) =>
		{
			var thiss = (obj as EmbIconButtonBase)!;
			thiss.UpdateColors();
		});


	public bool IsActive
	{
		get => (bool)GetValue(IsActiveProperty);
		set => SetValue(IsActiveProperty, value);
	}

	#endregion

	#region Clicked
	protected void InvokeClicked() => Clicked?.Invoke(this, EventArgs.Empty);

	public event EventHandler Clicked;
	#endregion

	#region Action Command


	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EmbIconButtonBase),
		null,
		BindingMode.TwoWay);


	public ICommand Command
	{
		get => (ICommand)GetValue(CommandProperty);
		set => SetValue(CommandProperty, value);
	}

	/// <summary>
	/// Its value is passed to Command.Execute as it stands at tap time.
	/// </summary>
	public static readonly BindableProperty CommandPropertyParam = BindableProperty.Create(nameof(CommandParam), typeof(object), typeof(EmbIconButtonBase),
		null,
		BindingMode.TwoWay);


	public object CommandParam
	{
		get => GetValue(CommandPropertyParam);
		set => SetValue(CommandPropertyParam, value);
	}


	#endregion

	#region FontIconsGlyphSize

	protected void UpdateFontGlyphSize()
	{
		foreach (var source in this.FontImageSources)
		{
			source.FontSize = this.FontIconsGlyphSize;
		}
	}

	/// <summary>
	/// As with the glyph, the 44.0 default is not pushed to the Labels; only a later change sets
	/// FontSize on each icon Label.
	/// </summary>
	public static readonly BindableProperty FontIconsGlyphSizeProperty = BindableProperty.Create(nameof(FontIconsGlyphSize), typeof(double), typeof(EmbIconButtonBase), 44.0,
		BindingMode.TwoWay,
		propertyChanged: (obj, _, val) =>
		{
			var thiss = (obj as EmbIconButtonBase)!;
			thiss.UpdateFontGlyphSize();
		});

	public double FontIconsGlyphSize
	{
		get => (double)GetValue(FontIconsGlyphSizeProperty);
		set => SetValue(FontIconsGlyphSizeProperty, value);
	}
	#endregion

	#region Available

	/// <summary>
	/// Defaults to true, so a tap runs the command until this is set false; each change also
	/// repaints through UpdateColors.
	/// </summary>
	public static readonly BindableProperty IsAvailableProperty = BindableProperty.Create(nameof(IsAvailable), typeof(bool), typeof(EmbIconButtonBase),
		true,
		BindingMode.TwoWay,
		propertyChanged: (obj, _, val) =>
		{
			var thiss = (obj as EmbIconButtonBase)!;
			thiss.UpdateColors();
		});


	public bool IsAvailable
	{
		get => (bool)GetValue(IsAvailableProperty);
		set => SetValue(IsAvailableProperty, value);
	}
	#endregion


}
