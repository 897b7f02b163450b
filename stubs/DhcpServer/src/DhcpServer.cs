// Stand-in for the DHCP server library the code names (namespace DotNetProjects.DhcpServer), which no
// package source serves: a small real DHCP server (BOOTP layout, magic cookie, options, message types),
// written from its callers in Brireria.Base.Network (src/Dhcp/DhcpServer.cs), with only the members they call.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace DotNetProjects.DhcpServer;

public enum DHCPMsgType : byte
{
    DHCPDISCOVER = 1,
    DHCPOFFER = 2,
    DHCPREQUEST = 3,
    DHCPACK = 5
}

public enum DHCPOption : byte
{
    SubnetMask = 1,
    Router = 3,
    DomainNameServer = 6,
    HostName = 12,
    VendorSpecificInformation = 43,
    IPAddressLeaseTime = 51,
    DHCPMessageType = 53,
    ServerIdentifier = 54,
    ParameterRequestList = 55,
    End = 255
}

/// <summary>
/// Values the server may put into a reply; the client gets those it asks for (option 55) or that are forced.
/// </summary>
public class DHCPReplyOptions
{
    public IPAddress? SubnetMask { get; set; }
    public IPAddress? RouterIP { get; set; }
    public IPAddress? ServerIdentifier { get; set; }
    public int IPAddressLeaseTime { get; set; }
    public IPAddress[]? DomainNameServers { get; set; }
    public Dictionary<DHCPOption, byte[]> OtherRequestedOptions { get; } = new();
}

/// <summary>
/// One client packet (BOOTREQUEST) as received, able to answer itself.
/// </summary>
public class DHCPRequest
{
    private const int OptionsStart = 240;
    private static readonly byte[] MagicCookie = [99, 130, 83, 99];
    private readonly byte[] _data;
    private readonly Dictionary<DHCPOption, byte[]> _options = new();
    private readonly DHCPServer _server;

    private DHCPRequest(byte[] data, DHCPServer server)
    {
        _data = data;
        _server = server;
        for (int i = OptionsStart; i + 1 < data.Length && data[i] != (byte)DHCPOption.End;)
        {
            if (data[i] == 0)
            {
                i++;
                continue;
            }
            int len = Math.Min(data[i + 1], data.Length - i - 2);
            _options[(DHCPOption)data[i]] = data.AsSpan(i + 2, len).ToArray();
            i += 2 + len;
        }
    }

    /// <summary>
    /// The request in the packet, or null when it is no BOOTREQUEST with the DHCP magic cookie.
    /// </summary>
    internal static DHCPRequest? Parse(byte[] data, DHCPServer server)
    {
        return data.Length >= OptionsStart && data[0] == 1 && data.AsSpan(236, 4).SequenceEqual(MagicCookie)
            ? new DHCPRequest(data, server)
            : null;
    }

    public DHCPMsgType GetMsgType() => (DHCPMsgType)(GetOptionData(DHCPOption.DHCPMessageType)?.FirstOrDefault() ?? 0);

    public Dictionary<DHCPOption, byte[]> GetAllOptions() => new(_options);

    public DHCPOption[]? GetRequestedOptionsList() =>
        GetOptionData(DHCPOption.ParameterRequestList)?.Select(b => (DHCPOption)b).ToArray();

    public byte[]? GetOptionData(DHCPOption option) => _options.TryGetValue(option, out var data) ? data : null;

    /// <summary>
    /// The client hardware address, hlen bytes long.
    /// </summary>
    public byte[] GetChaddr() => _data.AsSpan(28, Math.Min((int)_data[2], 16)).ToArray();

    /// <summary>
    /// Answers with the address: message type, server identifier and lease time always, every other
    /// option the client asked for or that is forced, when the reply options hold a value for it.
    /// </summary>
    public void SendDHCPReply(DHCPMsgType msgType, IPAddress ip, DHCPReplyOptions replyOptions, DHCPOption[]? forcedOptions = null)
    {
        var values = new Dictionary<DHCPOption, byte[]>(replyOptions.OtherRequestedOptions);
        if (replyOptions.SubnetMask != null)
        {
            values[DHCPOption.SubnetMask] = replyOptions.SubnetMask.GetAddressBytes();
        }
        if (replyOptions.RouterIP != null)
        {
            values[DHCPOption.Router] = replyOptions.RouterIP.GetAddressBytes();
        }
        var dns = replyOptions.DomainNameServers?.Where(a => a.AddressFamily == AddressFamily.InterNetwork).SelectMany(a => a.GetAddressBytes()).ToArray();
        if (dns?.Length > 0)
        {
            values[DHCPOption.DomainNameServer] = dns;
        }

        // BOOTREPLY: the request's xid, flags, giaddr and chaddr; yiaddr the address; no sname/file.
        var head = _data.AsSpan(0, 236).ToArray();
        head[0] = 2;
        head[3] = 0;
        ip.GetAddressBytes().CopyTo(head, 16);
        Array.Clear(head, 44, 192);
        var reply = new List<byte>(head);
        reply.AddRange(MagicCookie);
        void Add(DHCPOption option, byte[] value)
        {
            reply.Add((byte)option);
            reply.Add((byte)value.Length);
            reply.AddRange(value);
        }
        Add(DHCPOption.DHCPMessageType, [(byte)msgType]);
        if (replyOptions.ServerIdentifier != null)
        {
            Add(DHCPOption.ServerIdentifier, replyOptions.ServerIdentifier.GetAddressBytes());
        }
        Add(DHCPOption.IPAddressLeaseTime, BitConverter.GetBytes(IPAddress.HostToNetworkOrder(replyOptions.IPAddressLeaseTime)));
        foreach (var option in (GetRequestedOptionsList() ?? []).Concat(forcedOptions ?? []).Distinct())
        {
            if (values.TryGetValue(option, out var value))
            {
                Add(option, value);
            }
        }
        reply.Add((byte)DHCPOption.End);
        _server.Send(reply.ToArray());
    }
}

/// <summary>
/// Listens on UDP 67 at the given address and broadcasts replies to port 68 on the answer interface.
/// </summary>
public class DHCPServer : IDisposable
{
    private readonly IPAddress _address;
    private Socket? _socket;

    public DHCPServer(IPAddress address)
    {
        _address = address;
    }

    public event Action<DHCPRequest>? OnDataReceived;

    public IPAddress BroadcastAddress { get; set; } = IPAddress.Broadcast;

    public NetworkInterface? SendDhcpAnswerNetworkInterface { get; set; }

    public void Start()
    {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };
        var nic = SendDhcpAnswerNetworkInterface ?? NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(_address)));
        if (OperatingSystem.IsLinux() && nic != null)
        {
            // Linux hands broadcasts only to wildcard-bound sockets: bind to the interface instead
            // (SO_BINDTODEVICE), which also sends the replies out of it.
            _socket.SetRawSocketOption(1, 25, Encoding.ASCII.GetBytes(nic.Name + "\0"));
            _socket.Bind(new IPEndPoint(IPAddress.Any, 67));
        }
        else
        {
            _socket.Bind(new IPEndPoint(_address, 67));
        }
        var socket = _socket;
        new Thread(() => Receive(socket)) { IsBackground = true, Name = "DHCPServer" }.Start();
    }

    private void Receive(Socket socket)
    {
        var buffer = new byte[1500];
        while (true)
        {
            try
            {
                int length = socket.Receive(buffer);
                var request = DHCPRequest.Parse(buffer.AsSpan(0, length).ToArray(), this);
                if (request != null)
                {
                    OnDataReceived?.Invoke(request);
                }
            }
            catch (Exception)
            {
                // Closed by Dispose: stop; otherwise a failing packet or handler: keep listening.
                if (_socket != socket)
                {
                    return;
                }
            }
        }
    }

    internal void Send(byte[] packet)
    {
        _socket?.SendTo(packet, new IPEndPoint(BroadcastAddress, 68));
    }

    public void Dispose()
    {
        var socket = _socket;
        _socket = null;
        socket?.Dispose();
    }
}
