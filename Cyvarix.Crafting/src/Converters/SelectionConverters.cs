using System.Globalization;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Converters;

/// <summary>
/// True when the bound value equals the parameter (an enum value given with x:Static); back, a choice
/// turned on sets the value to the parameter (as a radio button does) and one turned off changes nothing.
/// </summary>
public class EqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? parameter : Binding.DoNothing;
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

/// <summary>
/// A file card's colour by its IsSelected: the theme's SelectedCell* colour when selected, else Cell*
/// (App.SetTheme keeps both plain keys current).
/// </summary>
public abstract class SelectedCellColorConverter(string part) : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => AppColors.GetColor((value is true ? "SelectedCell" : "Cell") + part);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}

public class SelectedBorderColorConverter() : SelectedCellColorConverter("Border");

public class SelectedBackgroundColorConverter() : SelectedCellColorConverter("Background");

public class SelectedTextColorConverter() : SelectedCellColorConverter("Text");
