// Stands in for: an LED display controller on the LAN, i.e. its HTTPS gateway (127.0.0.1:16674)
// and its answer to the UDP device search (port 16601). It speaks the envelope of
// GatewayProtocol and the packets of UdpPackageConvert.
using Brireria.Base.Network.Udp;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Protocol;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace StandIns;

/// <summary>
/// A device: every gateway path keeps the JSON last posted to it and returns it on GET (an
/// unknown path answers 404); a search packet is answered with the device's description.
/// </summary>
public sealed class DeviceStandIn : IAsyncDisposable
{
    public const int HttpsPort = 16674;
    public const int SearchPort = 16601;

    private static readonly Lazy<DeviceStandIn> _shared = new(() => Start(new SearchResultDeviceModel
    {
        Sn = "STANDIN0001",
        ModelId = 1,
        Width = 1920,
        Height = 1080,
        TerminalEntrancePortHttps = HttpsPort,
        SFConfig = new SFConfig { ConfigInfo = { CscParameters = new CscParameters { ScreenBrightness = true, BrightnessPolicyAccess = true, ColorTemperature = true } } }
    }));

    private readonly UdpPackageConvert _convert = new UdpPackageConvert();
    private WebApplication? _app;
    private UdpClient? _udp;
    private int _searchRequests;

    private DeviceStandIn(SearchResultDeviceModel description)
    {
        Description = description;
    }

    /// <summary>
    /// The one device of this process (the ports are fixed), started on first use.
    /// </summary>
    public static DeviceStandIn Shared => _shared.Value;

    public SearchResultDeviceModel Description { get; }

    /// <summary>
    /// The JSON last posted, by path.
    /// </summary>
    public ConcurrentDictionary<string, JToken> Store { get; } = new ConcurrentDictionary<string, JToken>();

    /// <summary>
    /// Paths posted to, in order of arrival.
    /// </summary>
    public ConcurrentQueue<string> PostedPaths { get; } = new ConcurrentQueue<string>();

    public int SearchRequests => _searchRequests;

    public static DeviceStandIn Start(SearchResultDeviceModel description)
    {
        var device = new DeviceStandIn(description);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, HttpsPort, l => l.UseHttps(CloudStandIn.CreateCertificate())));
        device._app = builder.Build();
        device._app.Run(device.HandleAsync);
        device._app.StartAsync().GetAwaiter().GetResult();
        device._udp = new UdpClient(new IPEndPoint(IPAddress.Any, SearchPort)) { EnableBroadcast = true };
        _ = device.AnswerSearchesAsync(device._udp);
        return device;
    }

    private async Task HandleAsync(HttpContext context)
    {
        var path = context.Request.Path.Value ?? "/";
        var envelope = new GatewayEnvelope { Code = 0, Message = "ok" };
        if (HttpMethods.IsPost(context.Request.Method))
        {
            using var reader = new StreamReader(context.Request.Body);
            envelope.Data = Store[path] = JToken.Parse(await reader.ReadToEndAsync());
            PostedPaths.Enqueue(path);
        }
        else if (Store.TryGetValue(path, out var value))
        {
            envelope.Data = value;
        }
        else
        {
            context.Response.StatusCode = envelope.Code = 404;
            envelope.Message = "not found";
        }
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(JsonConvert.SerializeObject(envelope));
    }

    private async Task AnswerSearchesAsync(UdpClient udp)
    {
        var search = _convert.OnCreatePackage();
        while (true)
        {
            try
            {
                var received = await udp.ReceiveAsync();
                if (received.Buffer.AsSpan().SequenceEqual(search))
                {
                    Interlocked.Increment(ref _searchRequests);
                    var payload = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Description));
                    var reply = _convert.OnCreatePackage(payload, 0, payload.Length);
                    await udp.SendAsync(reply, reply.Length, received.RemoteEndPoint);
                }
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        _udp?.Dispose();
        if (_app != null)
        {
            await _app.DisposeAsync();
        }
    }
}
