/*
 * Checks DeviceUdpValidator: an address in a local subnet passes without any HTTP call, other
 * addresses are probed over HTTPS with the outcome cached per IP, and a cached result is used
 * instead of a new probe.
 */
using brireria.Core.Device.Discovery;
using Brireria.Base.Network.Http.Interface;
using StandIns;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Brireria.Tests;

public class DeviceUdpValidatorTests
{
    private readonly ValidationResultCache _cache = new ValidationResultCache();

    [Fact]
    public async Task Lan_passes_without_http_others_are_checked_over_https_and_cached()
    {
        _ = DeviceStandIn.Shared;
        var validator = new DeviceUdpValidator(new DefaultHttpClient(), new SubnetValidator(), _cache);
        // The first up, non-loopback IPv4 address, picked with the same filter SubnetValidator
        // applies, so it lies in a local subnet.
        var lan = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .First(u => u.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();

        // Nothing answers on port 9: only the subnet rule can pass it, and nothing is cached.
        Assert.True(await validator.ValidateDeviceAsync(lan, 9));
        Assert.False(validator.TryGetCachedValidation(lan, out _));

        // Port 0 means the gateway port 16674, where the stand-in answers (404 counts as reachable).
        Assert.True(await validator.ValidateDeviceAsync("127.0.0.1", 0));
        Assert.True(validator.TryGetCachedValidation("127.0.0.1", out var reachable) && reachable);
        Assert.False(await validator.ValidateDeviceAsync("127.0.0.2", 0));
        Assert.True(validator.TryGetCachedValidation("127.0.0.2", out var unreachable) && !unreachable);

        validator.InvalidateCachedValidation("127.0.0.1");
        Assert.False(validator.TryGetCachedValidation("127.0.0.1", out _));
        _cache.Set("127.0.0.1", false);
        Assert.False(await validator.ValidateDeviceAsync("127.0.0.1", 0));

        validator.ClearCachedValidation();
        Assert.False(validator.TryGetCachedValidation("127.0.0.2", out _));

        // Without a port, the gateway port is asked too.
        Assert.True(await validator.ValidateDeviceAsync("127.0.0.1"));
    }
}
