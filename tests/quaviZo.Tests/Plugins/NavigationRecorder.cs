using System.Reflection;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Plugins;

/// <summary>An INavigationService that records each call (name and arguments) and does nothing else.</summary>
public class NavigationRecorder : DispatchProxy
{
    public List<(string Method, object[] Args)> Calls { get; } = new();

    public static (INavigationService Service, NavigationRecorder Recorder) Create()
    {
        var service = Create<INavigationService, NavigationRecorder>();
        // The proxy made by Create is the recorder itself, so this cast holds.
        return (service, (NavigationRecorder)service);
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        Calls.Add((method.Name, args));
        // Task methods get a completed task so awaiting callers go on, page lists are empty, value
        // types get their default and other types null.
        return method.ReturnType == typeof(Task) ? Task.CompletedTask
            : method.ReturnType == typeof(IReadOnlyList<Page>) ? Array.Empty<Page>()
            : method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
