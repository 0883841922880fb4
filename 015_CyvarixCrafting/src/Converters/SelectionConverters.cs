using System.Globalization;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Converters;

/// <summary>
/// True when the bound value equals the parameter (an enum value given with x:Static).
/// </summary>
public class EqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}

/// <summary>
/// True when the multiply selection state equals the MultiplySelectionEnum parameter.
/// </summary>
public class MultiplySelectionToBoolConverter : EqualsConverter { }

/// <summary>
/// True when the insert-image choice equals the SelectedInsertImageEnum parameter.
/// </summary>
public class SelectedInsertImageConverter : EqualsConverter { }

/// <summary>
/// True while a multiply mode is chosen (the state is not None).
/// </summary>
public class MultiplyNoneSelectionToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is MultiplySelectionEnum state && state != MultiplySelectionEnum.None;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
