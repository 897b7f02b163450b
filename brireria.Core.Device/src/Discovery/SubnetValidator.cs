/*
 * Decides whether an IPv4 string lies in the subnet of any up, non-loopback interface on this
 * machine. It masks the target and each interface address with that address's mask and compares
 * the results. Unparsable input and IPv6 give false.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace brireria.Core.Device.Discovery
{
    public interface ISubnetValidator
    {
        bool IsIpInLocalSubnet(string ip);
    }

    /// <summary>
    /// True for an IPv4 address inside the subnet of an active LAN interface (loopback excluded).
    /// </summary>
    public class SubnetValidator : ISubnetValidator
    {
        public bool IsIpInLocalSubnet(string ip)
        {
            if (!IPAddress.TryParse(ip, out var address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            var target = BitConverter.ToUInt32(address.GetAddressBytes());
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                .Any(u =>
                {
                    var mask = BitConverter.ToUInt32(u.IPv4Mask.GetAddressBytes());
                    return (BitConverter.ToUInt32(u.Address.GetAddressBytes()) & mask) == (target & mask);
                });
        }
    }
}
