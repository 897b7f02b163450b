/*
 * Sends GET requests through one shared HttpClient and wraps the status code and the body, as text
 * or parsed from JSON, into an HttpResult. The shared client has no timeout of its own; each call
 * sets its limit through a linked cancellation source.
 */
using Brireria.Base.Utils.Helper;

namespace Brireria.Base.Network.Http.Interface;

/// <summary>
/// IHttpClient over HttpClient. LAN devices ship self-signed certificates, so any certificate
/// is accepted.
/// </summary>
public class DefaultHttpClient : IHttpClient
{
    private static readonly HttpClient _client = new HttpClient(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
    })
    {
        Timeout = Timeout.InfiniteTimeSpan
    };

    public async Task<HttpResult<T>> Get<T>(string url, IDictionary<string, string>? headers, IDictionary<string, string>? query, CancellationToken? cancellationToken, TimeSpan? timeout)
    {
        if (query is { Count: > 0 })
        {
            // Query pairs are escaped and joined with '&' after '&' or '?', depending on whether
            // the URL already has a query. For example, "a?x=1" with {y: "b c"} becomes
            // "a?x=1&y=b%20c".
            url += (url.Contains('?') ? "&" : "?") + string.Join("&", query.Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)));
        }
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        foreach (var header in headers ?? new Dictionary<string, string>())
        {
            // Headers are added without format checks; one the request header collection refuses
            // is dropped silently.
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken ?? CancellationToken.None);
        // The default is 100 seconds, and the limit covers both sending and reading the body.
        // Cancellation throws instead of returning a result.
        cts.CancelAfter(timeout ?? TimeSpan.FromSeconds(100));
        using var response = await _client.SendAsync(request, cts.Token).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
        // Non-success codes are still returned with their body. When T is string the raw body is
        // used; otherwise it is parsed, giving default on empty or bad JSON.
        return new HttpResult<T>
        {
            Code = (int)response.StatusCode,
            Data = body is T text ? text : iJsonConvert.DeserializeObject<T>(body)
        };
    }
}
