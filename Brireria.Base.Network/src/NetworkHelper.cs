using System.Net.NetworkInformation;

namespace Brireria.Base.Network;

public static class NetworkHelper
{
    /// <summary>
    /// True when a socket of this machine already listens on the UDP port.
    /// </summary>
    public static bool IsUdpPortInUse(int port)
    {
        return IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == port);
    }
}
