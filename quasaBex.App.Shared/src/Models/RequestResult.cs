using System.Net;

namespace quasaBex.App.Shared.Models;

public enum RequestStatusCode
{
    OK,
    Failed,
    BadRequest,
    Unauthorized,
    Forbidden,
    NotFound,
    ServerError
}

public static class RequestStatusCodeExtensions
{
    /// <summary>
    /// Any 2xx code maps to OK, and any code of 500 or more maps to ServerError. Codes not listed,
    /// such as 302 or 409, map to Failed.
    /// </summary>
    public static RequestStatusCode ToRequestStatusCode(this HttpStatusCode statusCode) => statusCode switch
    {
        _ when (int)statusCode >= 200 && (int)statusCode < 300 => RequestStatusCode.OK,
        HttpStatusCode.BadRequest => RequestStatusCode.BadRequest,
        HttpStatusCode.Unauthorized => RequestStatusCode.Unauthorized,
        HttpStatusCode.Forbidden => RequestStatusCode.Forbidden,
        HttpStatusCode.NotFound => RequestStatusCode.NotFound,
        _ when (int)statusCode >= 500 => RequestStatusCode.ServerError,
        _ => RequestStatusCode.Failed
    };
}

/// <summary>
/// Outcome of a server call: the data (null on failure), the status and the reason or error text.
/// </summary>
public class RequestResult<T>
{
    public RequestResult(T data, RequestStatusCode statusCode, string message)
    {
        Data = data;
        StatusCode = statusCode;
        Message = message;
    }

    public T Data { get; }
    public RequestStatusCode StatusCode { get; }
    public string Message { get; }
    /// <summary>
    /// Only OK counts as valid. Every other status, Failed included, makes IsValid false.
    /// </summary>
    public bool IsValid => StatusCode == RequestStatusCode.OK;
}
