/*
 * Enumerates the two unit systems, metric and imperial, that a measurement can use.
 */
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting
{
  public enum MeasurementUnitsEnum
  {
    Metric,
    Imperial
  }
}
