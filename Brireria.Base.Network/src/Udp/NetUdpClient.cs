using Brireria.Base.Log;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;

namespace Brireria.Base.Network.Udp;

/// <summary>
/// UDP client of the device search: sends search packets (broadcast or to single IPs) and hands
/// each parsed reply to the search listener, after recording its time with the datagram listener.
/// </summary>
public class NetUdpClient
{
    private readonly IUdpPackageConvert _convert;
    private readonly SearchListener _onResult;
    private readonly SearchDatagramQueuedListener _onDatagram;
    private readonly object _lock = new object();
    private UdpClient? _client;

    public NetUdpClient(IUdpPackageConvert convert, int port, SearchListener onResult, SearchDatagramQueuedListener onDatagram)
    {
        _convert = convert;
        _onResult = onResult;
        _onDatagram = onDatagram;
    }

    /// <summary>
    /// Listens on the port (closing any earlier socket); when it cannot be bound, on a port the
    /// system picks. Returns the port actually bound.
    /// </summary>
    public int Start(int port)
    {
        lock (_lock)
        {
            _client?.Dispose();
            UdpClient client;
            try
            {
                client = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            }
            catch (SocketException ex)
            {
                NLogHelper.LogError($"NetUdpClient bind {port} failed, using a free port", ex);
                client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            }
            client.EnableBroadcast = true;
            _client = client;
            _ = ReceiveLoopAsync(client);
            return ((IPEndPoint)client.Client.LocalEndPoint!).Port;
        }
    }

    public int Restart(int port)
    {
        return Start(port);
    }

    /// <summary>
    /// Broadcasts a search packet to the devices' port.
    /// </summary>
    public void RequestSearch(int terminalPort)
    {
        Send(new IPEndPoint(IPAddress.Broadcast, terminalPort));
    }

    /// <summary>
    /// Sends a search packet to each IP; one failing address does not stop the others.
    /// </summary>
    public void SearchSingleIPs(List<string> ips, int terminalPort)
    {
        foreach (var ip in ips)
        {
            try
            {
                Send(new IPEndPoint(IPAddress.Parse(ip), terminalPort));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("NetUdpClient search " + ip, ex);
            }
        }
    }

    private void Send(IPEndPoint endPoint)
    {
        var package = _convert.OnCreatePackage();
        _client?.Send(package, package.Length, endPoint);
    }

    private async Task ReceiveLoopAsync(UdpClient client)
    {
        while (true)
        {
            UdpReceiveResult received;
            try
            {
                received = await client.ReceiveAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A replaced socket ends its loop; errors of the current one (e.g. an ICMP
                // reset) are logged and receiving goes on.
                if (!ReferenceEquals(client, _client))
                {
                    return;
                }
                NLogHelper.LogError("NetUdpClient receive error", ex);
                continue;
            }

            try
            {
                var json = _convert.OnParsePackage(received.Buffer);
                if (string.IsNullOrEmpty(json))
                {
                    continue;
                }
                var ip = received.RemoteEndPoint.Address.ToString();
                _onDatagram?.Invoke(SnOf(json), ip, DateTime.UtcNow);
                _onResult?.Invoke(json, ip);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("NetUdpClient reply error", ex);
            }
        }
    }

    private static string SnOf(string json)
    {
        try
        {
            return (string?)JObject.Parse(json).GetValue("sn", StringComparison.OrdinalIgnoreCase) ?? "";
        }
        catch (Exception)
        {
            return "";
        }
    }
}
