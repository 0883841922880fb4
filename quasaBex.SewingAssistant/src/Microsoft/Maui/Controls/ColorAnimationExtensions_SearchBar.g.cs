#nullable enable

using CommunityToolkit.Maui.Core.Extensions;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Extensions for animating <see cref="SearchBar"/> text color properties to <see cref="Color"/> values.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "1.0.0.0")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
static partial class ColorAnimationExtensions_SearchBar
{
	/// <summary>
	/// Animate TextColor property to the target color
	/// </summary>
	/// <param name = "element"><see cref="SearchBar"/></param>
	/// <param name = "color">Target <see cref="Color"/></param>
	/// <param name = "rate"><see cref="AnimationExtensions.Animate(IAnimatable, string, Action{double}, double, double, uint, uint, Easing?, Action{double, bool}?, Func{bool}?)"/> parameter</param>
	/// <param name = "length"><see cref="AnimationExtensions.Animate(IAnimatable, string, Action{double}, double, double, uint, uint, Easing?, Action{double, bool}?, Func{bool}?)"/> parameter</param>
	/// <param name = "easing"><see cref="AnimationExtensions.Animate(IAnimatable, string, Action{double}, double, double, uint, uint, Easing?, Action{double, bool}?, Func{bool}?)"/> parameter</param>
	/// <param name = "token">SourceGenerated extension on <see cref="SearchBar"/> to Animate the <see cref="InputView.TextColor"/> property</param>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ArgumentException"></exception>
	public static global::System.Threading.Tasks.Task<bool> TextColorTo(this SearchBar element, global::Microsoft.Maui.Graphics.Color color, uint rate = 16, uint length = 250, global::Microsoft.Maui.Easing? easing = null, global::System.Threading.CancellationToken token = default)
	{
		global::System.ArgumentNullException.ThrowIfNull(element);
		global::System.ArgumentNullException.ThrowIfNull(color);
		if (element is not global::Microsoft.Maui.ITextStyle)
		{
			throw new global::System.ArgumentException(message: $"Element must implement {"ITextStyle"}", paramName: nameof(element));
		}

		var e = element;
		if (e.TextColor is null)
		{
			e.TextColor = global::Microsoft.Maui.Graphics.Colors.Transparent;
		}

		var animationCompletionSource = new global::System.Threading.Tasks.TaskCompletionSource<bool>();
		try
		{
			var animation = new global::Microsoft.Maui.Controls.Animation();
			animation.Add(0, 1, element.TextColorSectionTo_r(color.Red));
			animation.Add(0, 1, element.TextColorSectionTo_g(color.Green));
			animation.Add(0, 1, element.TextColorSectionTo_b(color.Blue));
			animation.Add(0, 1, element.TextColorSectionTo_a(color.Alpha));
			animation.Commit(element, "TextColorTo", rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
		}
		catch (global::System.ArgumentException exc)
		{
			global::System.Diagnostics.Trace.WriteLine($"{exc.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {exc.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task.WaitAsync(token);
	}

	internal static Animation TextColorSectionTo_r(this SearchBar element, float targetRed)
	{
		return new Animation(
			callback: v => element.TextColor = element.TextColor.WithRed(v),
			start: element.TextColor.Red,
			end: targetRed
		);
	}

	internal static Animation TextColorSectionTo_g(this SearchBar element, float targetGreen)
	{
		return new Animation(
			callback: v => element.TextColor = element.TextColor.WithGreen(v),
			start: element.TextColor.Green,
			end: targetGreen
		);
	}

	internal static Animation TextColorSectionTo_b(this SearchBar element, float targetBlue)
	{
		return new Animation(
			callback: v => element.TextColor = element.TextColor.WithBlue(v),
			start: element.TextColor.Blue,
			end: targetBlue
		);
	}

	internal static Animation TextColorSectionTo_a(this SearchBar element, float targetAlpha)
	{
		return new Animation(
			callback: v => element.TextColor = element.TextColor.WithAlpha((float)v),
			start: element.TextColor.Alpha,
			end: targetAlpha
		);
	}
}
