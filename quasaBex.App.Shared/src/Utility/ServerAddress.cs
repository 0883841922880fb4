namespace quasaBex.App.Shared.Utility;

/// <summary>
/// Points the app's server addresses at one server: when the environment variable QUAVIZO_SERVER holds
/// an address such as http://127.0.0.1:5599, the scheme, host and port of a URL are replaced by it and
/// its path and query are kept. Without it, URLs come back unchanged.
/// </summary>
public static class ServerAddress
{
    public const string Variable = "QUAVIZO_SERVER";

    public static string Apply(string url)
    {
        var server = Environment.GetEnvironmentVariable(Variable)?.TrimEnd('/');
        var start = url?.IndexOf("://") ?? -1;
        if (string.IsNullOrEmpty(server) || start < 0) return url;
        var path = url.IndexOf('/', start + 3);
        return server + (path < 0 ? "" : url[path..]);
    }
}
