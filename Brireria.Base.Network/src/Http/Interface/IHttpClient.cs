namespace Brireria.Base.Network.Http.Interface;

/// <summary>
/// Answer of an HTTP request: the status code and the body (raw for string, else deserialised).
/// </summary>
public class HttpResult<T>
{
    public int Code { get; set; }

    public T? Data { get; set; }
}

public interface IHttpClient
{
    /// <summary>
    /// GETs the URL. Every HTTP status gives a result; a timeout, connection or TLS error throws.
    /// </summary>
    Task<HttpResult<T>> Get<T>(string url, IDictionary<string, string>? headers, IDictionary<string, string>? query, CancellationToken? cancellationToken, TimeSpan? timeout);
}
