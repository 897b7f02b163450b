using brireria.Core.Device.Discovery;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.DiscoveryDevice;
using StandIns;
using System.Net;
using System.Net.Sockets;

namespace Brireria.Tests;

/// <summary>
/// One class: the discovery is a process-wide singleton. The broadcast needs ./test.sh's network
/// namespace.
/// </summary>
public class DeviceDiscoveryTests
{
    private readonly DeviceStandIn _device = DeviceStandIn.Shared;

    private static DeviceDiscovery Discovery => DeviceDiscovery.Instance;

    private static Task<DeviceModel> Found(Action<DeviceDiscoveryListener> start)
    {
        // Continuations run asynchronously, so the test does not resume on the thread that called
        // the listener.
        var found = new TaskCompletionSource<DeviceModel>(TaskCreationOptions.RunContinuationsAsynchronously);
        start(device => found.TrySetResult(device));
        return found.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Binding the same port again must throw, which shows the listener holds it.
    /// </summary>
    private static void AssertBound(int port)
    {
        Assert.Throws<SocketException>(() => new UdpClient(new IPEndPoint(IPAddress.Any, port)).Dispose());
    }

    [Fact]
    public async Task StartSearchByIps_hands_the_listener_the_device_and_records_its_time()
    {
        var start = DateTime.UtcNow;
        var found = await Found(listener => Discovery.StartSearchByIps(listener, "127.0.0.1", null!));
        Assert.Equal((_device.Description.Sn, "127.0.0.1", DeviceStandIn.HttpsPort, 1920, DeviceType.RealDevice),
            (found.Sn, found.Ip, found.TerminalEntrancePortHttps, found.Width, found.DeviceType));

        Assert.True(Discovery.TryGetLastUdpDatagramReceivedAt(found.Sn, out var seen));
        Assert.InRange(seen, start, DateTime.UtcNow);
        // A time earlier than the one recorded is ignored, and a later one replaces it.
        Discovery.RecordUdpDatagramReceived(found.Sn, found.Ip, seen.AddMinutes(-1));
        Assert.True(Discovery.TryGetLastUdpDatagramReceivedAt(found.Sn, out var after) && after == seen);
        Discovery.RecordUdpDatagramReceived(found.Sn, found.Ip, seen.AddMinutes(1));
        Assert.True(Discovery.TryGetLastUdpDatagramReceivedAt(found.Sn, out after) && after == seen.AddMinutes(1));
    }

    [Fact]
    public void Ip_list_add_range_remove()
    {
        Discovery.AddSearchIps(new List<string> { "10.9.0.1", " ", "10.9.0.1" });
        // Both ends are included, giving three addresses; a range whose end is below its start
        // adds none.
        Discovery.AddSearchIpRange("10.9.1.1", "10.9.1.3");
        Discovery.AddSearchIpRange("10.9.2.5", "10.9.2.4");
        Assert.Equal(new[] { "10.9.0.1", "10.9.1.1", "10.9.1.2", "10.9.1.3" }, Discovery.Ips.Order());
        Assert.True(Discovery.ContainsIp("10.9.1.2"));
        Discovery.RemoveSearchIps(new List<string> { "10.9.1.2", "10.9.9.9" });
        Assert.False(Discovery.ContainsIp("10.9.1.2"));
        // A copy of the list is passed so that every address is removed.
        Discovery.RemoveSearchIps(Discovery.Ips.ToList());
        Assert.Empty(Discovery.Ips);
    }

    [Fact]
    public async Task Search_timer_finds_the_device_by_broadcast_until_stopped()
    {
        // Emptying the IP list leaves broadcast as the only way to find the device, so the found
        // address is not loopback.
        Discovery.RemoveSearchIps(Discovery.Ips.ToList());
        var found = await Found(listener => _ = Discovery.StartSearchTimer(listener, 200));
        Assert.Equal(_device.Description.Sn, found.Sn);
        Assert.NotEqual("127.0.0.1", found.Ip);

        Discovery.StopSearchTimer();
        // 300 ms lets a round already under way finish. With a 200 ms interval, 800 ms more
        // without new requests shows the timer has stopped.
        await Task.Delay(300);
        var requests = _device.SearchRequests;
        await Task.Delay(800);
        Assert.Equal(requests, _device.SearchRequests);
    }

    [Fact]
    public async Task The_port_bound_is_the_port_reported_also_after_restart()
    {
        AssertBound(Discovery.UdpSearchListenerPort);
        // Port 0 takes a free port, which is held busy for the restart below.
        using var busy = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        var busyPort = ((IPEndPoint)busy.Client.LocalEndPoint!).Port;

        // A restart on a taken port binds another port and reports it, which is then no longer the
        // default.
        Discovery.RestartUdpListener(busyPort);
        Assert.NotEqual(busyPort, Discovery.UdpSearchListenerPort);
        Assert.False(Discovery.GetUseDefaultUdpSearchListenerPort());
        AssertBound(Discovery.UdpSearchListenerPort);
        await Found(listener => Discovery.StartSearchByIps(listener, "127.0.0.1", null!));

        // 16600 is reported as the default port.
        Discovery.RestartUdpListener(16600);
        Assert.Equal(16600, Discovery.UdpSearchListenerPort);
        Assert.True(Discovery.GetUseDefaultUdpSearchListenerPort());
    }
}
