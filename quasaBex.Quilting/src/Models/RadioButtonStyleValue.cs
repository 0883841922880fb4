using quasaBex.Quilting.Enums;

namespace quasaBex.Quilting.Models;

/// <summary>The selected radio button of a ruler/unit sub menu, compared by its number.</summary>
public readonly struct RadioButtonStyleValue(int value)
{
	private readonly int _value = value;

	public static implicit operator int(RadioButtonStyleValue style) => style._value;
	public static implicit operator RadioButtonStyleValue(int value) => new(value);
	public static implicit operator RadioButtonStyleValue(RadioButtonStyle style) => new((int)style);
}
