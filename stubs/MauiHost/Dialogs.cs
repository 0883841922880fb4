// Stands in for what a platform shows for a page's DisplayAlert, DisplayActionSheet and DisplayPromptAsync (native
// dialogs; here recorded, printed and answered) and for its named font sizes (FontSize="Large" in XAML).
using Microsoft.Maui.Controls.Internals;

namespace MauiHost;

/// <summary>A dialog a page asked for; Arguments are MAUI's AlertArguments, ActionSheetArguments or PromptArguments.</summary>
public sealed record AlertRequest(Page Page, object Arguments, string Title, string Message, IReadOnlyList<string> Buttons)
{
    public override string ToString() => $"{Title} | {Message} | {string.Join(", ", Buttons)}";
}

public static partial class HeadlessPlatform
{
    static readonly List<AlertRequest> alerts = new();
    /// <summary>The dialogs asked for, in order.</summary>
    public static IReadOnlyList<AlertRequest> Alerts { get { lock (alerts) return alerts.ToArray(); } }
    /// <summary>Answers each dialog: a bool for an alert, a button's text for an action sheet, the text entered for a prompt.
    /// Default <see cref="Dismissed"/>.</summary>
    public static Func<AlertRequest, object> AnswerAlert { get; set; } = Dismissed;
    /// <summary>As a user who closes the dialog: alert false, action sheet its cancel button (or null), prompt null.</summary>
    public static object Dismissed(AlertRequest request) => request.Arguments switch { AlertArguments => false, ActionSheetArguments s => s.Cancel, _ => null };

    static Task<T> Show<T>(Page page, object arguments, string title, string message, params string[] buttons)
    {
        var request = new AlertRequest(page, arguments, title, message, buttons.Where(b => b != null).ToArray());
        lock (alerts) alerts.Add(request);
        Console.WriteLine($"[host] alert: {request}");
        return Task.FromResult((T)AnswerAlert(request));
    }

    // MAUI 10's alert manager asks the window's services for these keyed handlers before its platform's own dialogs.
    internal static object DialogHandler(object key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)((p, a) => Show<bool>(p, a, a.Title, a.Message, a.Accept, a.Cancel)),
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)((p, a) => Show<string>(p, a, a.Title, null, [a.Destruction, .. a.Buttons ?? [], a.Cancel])),
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)((p, a) => Show<string>(p, a, a.Title, a.Message, a.Accept, a.Cancel)),
        _ => null
    };
}

/// <summary>The app's or a window's services with what the platform adds: its dialog handlers, the embroidery
/// launcher that the Windows head registers in the app's place and animations timed on the UI thread.</summary>
sealed class PlatformServices(IServiceProvider services) : IKeyedServiceProvider
{
    static readonly HostEmbroideryLauncher embroideryLauncher = new();
    readonly Microsoft.Maui.Animations.AnimationManager animations = new(UiThread.Current.CreateTicker());
    public object GetService(Type serviceType) =>
        serviceType == typeof(quasaBex.App.Shared.Services.IEmbroideryDesktopLauncher) ? embroideryLauncher
        : serviceType == typeof(Microsoft.Maui.Animations.IAnimationManager) ? animations : services.GetService(serviceType);
    public object GetKeyedService(Type serviceType, object serviceKey) =>
        HeadlessPlatform.DialogHandler(serviceKey) ?? ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);
    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        HeadlessPlatform.DialogHandler(serviceKey) ?? ((IKeyedServiceProvider)services).GetRequiredKeyedService(serviceType, serviceKey);
}

/// <summary>The named font sizes of a desktop platform (WinUI's).</summary>
sealed class HostFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 15.667, NamedSize.Small => 18.667, NamedSize.Medium => 22.667, NamedSize.Large => 32, NamedSize.Header => 46,
        NamedSize.Title => 24, NamedSize.Subtitle => 20, NamedSize.Caption => 12, _ => 14
    };
}
