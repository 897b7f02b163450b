/*
 * Runs the DhcpServer against a hand-built DHCP client in a test network namespace and checks
 * which address and options a plain device and this machine are given. StartServer puts the server
 * on brtest1. Exchange broadcasts one raw request from port 68 on brtest0 and parses the matching
 * reply. Each test sends a DISCOVER and then a REQUEST with the same one-byte id, and stops the
 * server in finally so that the next test can bind again.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Brireria.Base.Network.Dhcp;

namespace Brireria.Tests;

/// <summary>
/// Runs only inside the test network namespace of ./test.sh, which has the veth pair brtest0/brtest1.
/// </summary>
public sealed class NamespaceFactAttribute : FactAttribute
{
    /// <summary>
    /// The check runs when the attribute is constructed, so a machine without the veth pair reports
    /// the test as skipped rather than failed.
    /// </summary>
    public NamespaceFactAttribute()
    {
        if (!NetworkInterface.GetAllNetworkInterfaces().Any(n => n.Name == "brtest0"))
        {
            Skip = "needs the veth pair brtest0/brtest1 of ./test.sh's network namespace";
        }
    }
}

/// <summary>
/// The server on brtest1 (10.77.0.2) against a client broadcasting real DHCP packets from port 68 on brtest0.
/// </summary>
public class DhcpServerTests
{
    private static readonly IPAddress ServerIp = IPAddress.Parse("10.77.0.2");
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with this event unset; the
    /// server sets it through SearchAction.
    /// </summary>
    private readonly ManualResetEventSlim _searched = new();

    private DhcpServer StartServer()
    {
        var server = new DhcpServer
        {
            Ip = ServerIp,
            NetworkInterface = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name == "brtest1"),
            SearchAction = _searched.Set
        };
        server.Start();
        return server;
    }

    /// <summary>
    /// Broadcasts a DISCOVER (1) or REQUEST (3) and returns the reply's address, message type and options.
    /// </summary>
    private static (string Ip, byte Type, Dictionary<byte, byte[]> Options) Exchange(byte type, byte mac, string? host = null, string? requested = null)
    {
        using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true, ReceiveTimeout = 5000 };
        // Passes the NUL-terminated name of brtest0, the client side of the pair, as a raw socket
        // option.
        socket.SetRawSocketOption(1, 25, "brtest0\0"u8);
        socket.Bind(new IPEndPoint(IPAddress.Any, 68));
        // The 236 zero bytes are the fixed BOOTP header. After them come the DHCP magic cookie,
        // option 53 with the message type, and option 55 asking for options 1, 3, 6 and 51.
        var packet = new List<byte>(new byte[236]) { 99, 130, 83, 99, 53, 1, type, 55, 4, 1, 3, 6, 51 };
        (packet[0], packet[1], packet[2], packet[7], packet[10], packet[33]) = ((byte)1, (byte)1, (byte)6, mac, (byte)0x80, mac);
        if (host != null)
        {
            packet.AddRange([12, (byte)host.Length, .. host.Select(c => (byte)c)]);
        }
        if (requested != null)
        {
            // For a REQUEST, option 50 names the offered address and option 54 the server that
            // offered it.
            packet.AddRange([50, 4, .. IPAddress.Parse(requested).GetAddressBytes(), 54, 4, .. ServerIp.GetAddressBytes()]);
        }
        packet.Add(255);
        socket.SendTo(packet.ToArray(), new IPEndPoint(IPAddress.Broadcast, 67));

        var reply = new byte[1500];
        // With ReceiveTimeout set, Receive throws after 5 seconds, so the test fails instead of
        // hanging. The loop skips datagrams shorter than header plus cookie, anything that is not
        // a reply, and replies whose id byte belongs to another mac.
        while (socket.Receive(reply) < 240 || reply[0] != 2 || reply[7] != mac)
        {
        }
        var options = new Dictionary<byte, byte[]>();
        // Options start after the 236-byte header and the 4-byte cookie, and are read as tag,
        // length and data until the end tag 255.
        for (int i = 240; reply[i] != 255; i += 2 + reply[i + 1])
        {
            options[reply[i]] = reply.AsSpan(i + 2, reply[i + 1]).ToArray();
        }
        // Offset 16 holds the offered address, and option 53 gives the reply type: 2 for OFFER, 5
        // for ACK.
        return (new IPAddress(reply.AsSpan(16, 4)).ToString(), options[53][0], options);
    }

    [NamespaceFact]
    public void Devices_GetOfferAckAndLowestFreeLease()
    {
        var server = StartServer();
        try
        {
            var offer = Exchange(1, 0xA1);
            Assert.Equal(("10.77.0.3", (byte)2), (offer.Ip, offer.Type));
            Assert.Equal([255, 255, 255, 0], offer.Options[1]);
            // An unknown device gets the subnet mask but no vendor option 43, and SearchAction has
            // not yet fired at the offer stage.
            Assert.False(offer.Options.ContainsKey(43) || _searched.IsSet);

            var ack = Exchange(3, 0xA1, requested: offer.Ip);
            Assert.Equal(("10.77.0.3", (byte)5), (ack.Ip, ack.Type));
            Assert.True(_searched.Wait(5000));

            // The lowest free octet, but never the server's own.
            Assert.Equal("10.77.0.4", Exchange(1, 0xA2).Ip);
        }
        finally
        {
            server.Stop();
        }
    }

    [NamespaceFact]
    public void ThisMachine_GetsServerAddressAndVendorOption()
    {
        var server = StartServer();
        try
        {
            // The host name is upper-cased, so the server has to recognise this machine regardless
            // of case.
            string host = Dns.GetHostName().ToUpperInvariant();
            var offer = Exchange(1, 0xB1, host);
            Assert.Equal(("10.77.0.2", (byte)2), (offer.Ip, offer.Type));
            var vendor = (string)typeof(DhcpServer).GetField("VendorIdentifier", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
            Assert.Equal(Encoding.ASCII.GetBytes(vendor), offer.Options[43]);

            var ack = Exchange(3, 0xB1, host, offer.Ip);
            Assert.Equal(("10.77.0.2", (byte)5), (ack.Ip, ack.Type));
            Assert.False(_searched.IsSet);
        }
        finally
        {
            server.Stop();
        }
    }
}
