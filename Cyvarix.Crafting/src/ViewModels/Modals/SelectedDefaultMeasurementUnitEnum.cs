/*
 * Default measurement unit choice, where Metric is the zero value and default.
 */
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.ViewModels.Modals;

public enum SelectedDefaultMeasurementUnitEnum
{
    Metric,
    Imperial
}
