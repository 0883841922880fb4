namespace quasaBex.App.Shared.Helpers;

public static class DateTimeHelper
{
    /// <summary>
    /// Server times are UTC; a value of unspecified kind is taken as UTC.
    /// </summary>
    public static DateTime ConvertUtcToLocal(DateTime utc) =>
        DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
}
