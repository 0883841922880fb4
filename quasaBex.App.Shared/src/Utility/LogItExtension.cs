namespace quasaBex.App.Shared.Utility;

public static class LogItExtension
{
    /// <summary>
    /// Writes the request and its status to the console and hands the response on, so a call can
    /// be wrapped in place: (await client.SendAsync(request)).LogIt().
    /// </summary>
    public static HttpResponseMessage LogIt(this HttpResponseMessage response)
    {
        var request = response?.RequestMessage;
        Console.WriteLine($"{request?.Method} {request?.RequestUri} -> {(int?)response?.StatusCode} {response?.ReasonPhrase}");
        return response;
    }
}
