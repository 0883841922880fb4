using Microsoft.Maui.Controls;

namespace EmbroideryApp
{
  /// <summary>
  /// Two values only; Metric is the default (zero) value of an uninitialised field.
  /// </summary>
  public enum MeasurementUnitsEnum
  {
    Metric,
    Imperial
  }
}
