/*
 * Names the two measurement systems: Metric (0) and Imperial (1).
 */
namespace quasaBex.App.Shared.Utility;

public enum MeasurementUnitsEnum
{
    Metric,
    Imperial
}
