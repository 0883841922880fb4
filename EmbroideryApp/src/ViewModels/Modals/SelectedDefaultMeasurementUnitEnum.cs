/*
 * Chooses between metric and imperial as the default measurement unit.
 */
using EmbroideryApp.Utils;

namespace EmbroideryApp.ViewModels.Modals;

public enum SelectedDefaultMeasurementUnitEnum
{
    Metric,
    Imperial
}
