// Stands in for the cloud node (no such server can be had here): HTTPS on a loopback port with a
// self-signed certificate made at start. Every route the program calls is in the one table Routes.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace StandIns;

/// <summary>
/// The cloud: spec-config version list and config files.
/// </summary>
public sealed partial class CloudStandIn : IAsyncDisposable
{
    /// <summary>
    /// The version-list path and query as ConfigFileHelper builds it, matched as it stands.
    /// </summary>
    public const string VersionConfigPath =
        "/gateway/apis?vnnox=djEvd2ViLWJhY2tlbmQtc2VydmljZS9jb25maWd1cmF0aW9uL3NwZWMtY29uZmln";

    private WebApplication? _app;

    /// <summary>
    /// Handlers by path with query ("/a?b=c") or by path alone; the exact path with query wins.
    /// </summary>
    public ConcurrentDictionary<string, Func<HttpContext, Task>> Routes { get; } = new();

    /// <summary>
    /// Config files listed in order: the key, its version and the JSON served as "data" (null: listed,
    /// but the file answers 404).
    /// </summary>
    public IReadOnlyList<(string Key, string Version, string? Json)> Configs { get; set; } = [];

    public int Port { get; private set; }

    /// <summary>
    /// The node as the program's settings name it: host and port.
    /// </summary>
    public string Node => "127.0.0.1:" + Port;

    public CloudStandIn()
    {
        Routes[VersionConfigPath] = c => WriteJsonAsync(c, JsonSerializer.Serialize(new
        {
            configList = Configs.Select(i => new { key = i.Key, jsonPath = $"https://{Node}/configs?key={Uri.EscapeDataString(i.Key)}", version = i.Version })
        }));
        Routes["/configs"] = c => Configs.FirstOrDefault(i => i.Key == c.Request.Query["key"]).Json is { } json
            ? WriteJsonAsync(c, "{\"data\":" + json + "}")
            : WriteJsonAsync(c, "{}", 404);
        AddAccountRoutes();
    }

    /// <summary>
    /// Starts listening on 127.0.0.1 at the port (0: a free one).
    /// </summary>
    public async Task<CloudStandIn> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = CreateCertificate();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, o => o.UseHttps(certificate)));
        _app = builder.Build();
        _app.Run(c => Routes.TryGetValue(c.Request.Path + c.Request.QueryString, out var handler) || Routes.TryGetValue(c.Request.Path, out handler)
            ? handler(c)
            : WriteJsonAsync(c, "{}", 404));
        await _app.StartAsync();
        Port = new Uri(_app.Urls.First()).Port;
        return this;
    }

    public static Task WriteJsonAsync(HttpContext context, string json, int status = 200)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        return context.Response.WriteAsync(json);
    }

    /// <summary>
    /// A self-signed certificate for 127.0.0.1, made fresh at each start.
    /// </summary>
    public static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    public async ValueTask DisposeAsync()
    {
        if (_app != null)
        {
            await _app.DisposeAsync();
        }
    }
}
