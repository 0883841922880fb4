namespace quasaBex.App.Shared.Views.Toast;

/// <summary>
/// Picks the icon and style of a toast.
/// </summary>
public enum ToastType
{
    Info,
    Success,
    Warning,
    Error,
    Copy
}
