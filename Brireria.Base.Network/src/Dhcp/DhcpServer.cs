/*
 * Runs a DHCP server on one network interface and leases IPv4 addresses to devices, keyed by
 * client hardware address. Each leased address shares the server's first three octets. Set Ip and
 * NetworkInterface before Start, which hooks Request to incoming packets; Stop disposes the
 * listener. Request parses each packet. A client whose host name matches this machine is answered
 * with the server's own address, and any other client is offered or acknowledged a lease from the
 * m_leases table, with SearchAction called after each such acknowledgement. Leases are held only
 * in memory and survive Stop.
 */
using DotNetProjects.DhcpServer;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brireria.Base.Log;

namespace Brireria.Base.Network.Dhcp;

public class DhcpServer
{
    //客期已扫描网关，通过IP分发功能分配IP至设备，此方式导致APP有重复的设备；故过滤
    private readonly Dictionary<string, IPAddress> m_leases = new();
    private DHCPServer m_dhcpServer;
    private NetworkInterface m_networkInterface;
    private IPAddress _ip;
    /// <summary>
    /// Compared case-insensitively with the host name a client sends, to recognise requests from
    /// this machine.
    /// </summary>
    private readonly string _hostName = Dns.GetHostName();
    private const string VendorIdentifier = "nova";
    /// <summary>
    /// ASCII bytes of VendorIdentifier, sent as the vendor-specific option only in offers to this
    /// machine.
    /// </summary>
    private static readonly byte[] VendorSpecificInformationPayload = Encoding.ASCII.GetBytes(VendorIdentifier);
    /// <summary>
    /// Extra option list handed to the library with offers to this machine, naming the
    /// vendor-specific option to include.
    /// </summary>
    private static readonly DHCPOption[] ForcedVendorReplyOptions =
    [
        DHCPOption.VendorSpecificInformation
    ];
    public NetworkInterface NetworkInterface { get => m_networkInterface; set => m_networkInterface=value; }
    public IPAddress Ip { get => _ip; set => _ip=value; }

    private Action _searchAction;
    /// <summary>
    /// Invoked after each ACK sent to another device, never after replies to this machine.
    /// </summary>
    public Action SearchAction { get => _searchAction; set => _searchAction=value; }

    public void Start()
    {
        // Ip and m_networkInterface must be set first; the interface also supplies the subnet mask
        // and DNS servers for every reply.
        m_dhcpServer = new DHCPServer(Ip);
        m_dhcpServer.OnDataReceived += Request;
        m_dhcpServer.BroadcastAddress = IPAddress.Broadcast;
        m_dhcpServer.SendDhcpAnswerNetworkInterface = m_networkInterface;
        m_dhcpServer.Start();
    }

    public void Stop()
    {
        // Works before Start or when called twice, since the field is null-checked and then
        // cleared.
        m_dhcpServer?.Dispose();
        m_dhcpServer = null;
    }

    /// <summary>
    /// Returns the stored lease for mac while it still shares the server's first three octets,
    /// otherwise allocates and stores a new one; returns null if Ip does not split into four parts,
    /// as with an IPv6 address.
    /// </summary>
    private IPAddress getNewIP(string mac)
    {
        IPAddress ip;
        string[] ipAddress = Ip.ToString()?.Split('.');
        if (ipAddress==null||ipAddress.Length!=4)
        {
            return null;
        }

        byte firstPlace = Convert.ToByte(ipAddress[0]);
        byte secondPlace = Convert.ToByte(ipAddress[1]);
        byte thirdPlace = Convert.ToByte(ipAddress[2]);
        byte lastPlace = (byte)(Convert.ToByte(ipAddress[3])+1);
        if (!m_leases.TryGetValue(mac, out ip))
        {
            ip = getNewIP(firstPlace, secondPlace, thirdPlace, lastPlace);
            m_leases.Add(mac, ip);
        }
        else
        {
            ipAddress = ip.ToString()?.Split('.');
            if (ipAddress==null||ipAddress.Length!=4)
            {
                return null;
            }

            byte curFirstPlace = Convert.ToByte(ipAddress[0]);
            byte curSecondPlace = Convert.ToByte(ipAddress[1]);
            byte curThirdPlace = Convert.ToByte(ipAddress[2]);
            // A stored lease whose first three octets no longer match the server's, e.g. after Ip
            // changes, is replaced by a fresh one in the current subnet.
            if (curFirstPlace!=firstPlace
                ||curSecondPlace!=secondPlace
                ||curThirdPlace!=thirdPlace)
            {
                ip = getNewIP(firstPlace, secondPlace, thirdPlace, lastPlace);
                if (m_leases.Remove(mac))
                {
                    m_leases.Add(mac, ip);
                }
            }
        }
        return ip;
    }

    private IPAddress getNewIP(byte newIpFirstPlace, byte newIpSecondPlace, byte newIpThirdPlace, byte newIpLastPlace)
    {
        // Gathers the last octets of leases sharing the given first three octets; if there are
        // none, the passed candidate is used unchanged.
        List<byte> lastPlaces = new();
        foreach (KeyValuePair<string, IPAddress> item in m_leases)
        {
            string[] currentIp = item.Value.ToString().Split('.');
            if (Convert.ToByte(currentIp[0])==newIpFirstPlace&&
                Convert.ToByte(currentIp[1])==newIpSecondPlace&&
                Convert.ToByte(currentIp[2])==newIpThirdPlace)
            {
                lastPlaces.Add(Convert.ToByte(currentIp[3]));
            }
        }
        if (lastPlaces?.Count>0)
        {
            List<byte> newLastPlaces = new();
            for (byte i = 2; i<255; i++)
            {
                newLastPlaces.Add(i);
            }
            // Once any lease exists in the subnet, the pick is the lowest free octet from 2 to
            // 254 other than the server's own, ignoring the server-based candidate; e.g. leases
            // .11 and .2 give .3. If all are taken, Min throws on the empty set and the request is
            // dropped by the catch in Request.
            lastPlaces.Add(Ip.GetAddressBytes()[3]);
            newIpLastPlace = newLastPlaces.Except(lastPlaces).Min();
        }

        return new IPAddress(new[] { newIpFirstPlace, newIpSecondPlace, newIpThirdPlace, newIpLastPlace });
    }

    private void Request(DHCPRequest dhcpRequest)
    {
        try
        {
            DHCPMsgType msgType = dhcpRequest.GetMsgType();
            Dictionary<DHCPOption, byte[]> options = dhcpRequest.GetAllOptions();
            string requestHostName = null;
            NLogHelper.LogDebug("Options:");
            foreach (DHCPOption op in options.Keys)
            {
                if (op == DHCPOption.HostName)
                {
                    // ByteArrayToString yields hex followed by printable text in parentheses, so
                    // the host name is the text between the first '(' and first ')'; e.g. bytes
                    // for "pc1" give "706331 (pc1)" and then "pc1".
                    string hostNameAndVendor = ByteArrayToString(options[op]);
                    if (hostNameAndVendor.Contains("("))
                    {
                        requestHostName = hostNameAndVendor.Substring(
                            hostNameAndVendor.IndexOf('(') + 1,
                            hostNameAndVendor.IndexOf(')') - hostNameAndVendor.IndexOf('(') - 1);
                    }
                }

                NLogHelper.LogDebug(op+": "+ByteArrayToString(options[op]));
            }

            DHCPOption[] requestedOptions = dhcpRequest.GetRequestedOptionsList();
            if (requestedOptions!=null)
            {
                NLogHelper.LogDebug("Requested options:");
                foreach (DHCPOption o in requestedOptions)
                {
                    NLogHelper.LogDebug(dhcpRequest.GetOptionData(o)?.ToString()+"---------"+o.ToString());
                }
            }

            // A host-name match decides between answering with the server's own address and
            // allocating a lease from the table.
            bool isLocalComputerRequest = IsLocalComputerRequest(requestHostName);
            DHCPReplyOptions replyOptions = BuildReplyOptions(false);

            // This machine receives Ip itself; the vendor option goes only in its OFFER, and other
            // message types get no reply.
            if (isLocalComputerRequest)
            {
                if (msgType==DHCPMsgType.DHCPDISCOVER)
                {
                    SendReply(dhcpRequest, DHCPMsgType.DHCPOFFER, Ip, BuildReplyOptions(true), true);
                }
                if(msgType==DHCPMsgType.DHCPREQUEST)
                {
                    SendReply(dhcpRequest, DHCPMsgType.DHCPACK, Ip, replyOptions);
                }

                return;
            }

            // Message types other than DISCOVER and REQUEST are only logged.
            if (msgType==DHCPMsgType.DHCPDISCOVER)
            {
                // The key is the whole hex-plus-text rendering of the hardware address field, so a
                // client gets the same lease in DISCOVER and REQUEST.
                string mac = ByteArrayToString(dhcpRequest.GetChaddr());
                IPAddress iPAddress = getNewIP(mac);
                SendReply(dhcpRequest, DHCPMsgType.DHCPOFFER, iPAddress, replyOptions);
            }

            if (msgType==DHCPMsgType.DHCPREQUEST)
            {
                string mac = ByteArrayToString(dhcpRequest.GetChaddr());
                IPAddress iPAddress = getNewIP(mac);
                SendReply(dhcpRequest, DHCPMsgType.DHCPACK, iPAddress, replyOptions);
                SearchAction?.Invoke();
            }
        }
        catch (Exception ex)
        {
            // Any failure, including an exhausted pool in getNewIP, is logged by message only, and
            // the packet gets no reply.
            NLogHelper.LogError(ex.Message);
        }
    }

    private bool IsLocalComputerRequest(string requestHostName)
    {
        // A null or blank name on either side never counts as a match.
        return !string.IsNullOrWhiteSpace(_hostName)
               && !string.IsNullOrWhiteSpace(requestHostName)
               && string.Equals(_hostName, requestHostName, StringComparison.OrdinalIgnoreCase);
    }

    private DHCPReplyOptions BuildReplyOptions(bool includeVendorIdentifier)
    {
        // The subnet mask comes from the interface's first IPv4 unicast address and is null if
        // there is none; a lease time of 216000 seconds is 60 hours.
        DHCPReplyOptions replyOptions = new()
        {
            SubnetMask = m_networkInterface.GetIPProperties()
                .UnicastAddresses
                .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?.IPv4Mask,
            RouterIP = Ip,
            ServerIdentifier = Ip,
            IPAddressLeaseTime = 216000,
            DomainNameServers = m_networkInterface.GetIPProperties().DnsAddresses.ToArray()
        };

        if (includeVendorIdentifier)
        {
            replyOptions.OtherRequestedOptions[DHCPOption.VendorSpecificInformation] = VendorSpecificInformationPayload;
        }

        return replyOptions;
    }

    private static void SendReply(
    DHCPRequest dhcpRequest,
    DHCPMsgType msgType,
    IPAddress ip,
    DHCPReplyOptions replyOptions,
    bool includeVendorIdentifier = false)
    {
        if (includeVendorIdentifier)
        {
            dhcpRequest.SendDHCPReply(msgType, ip, replyOptions, ForcedVendorReplyOptions);
            return;
        }

        dhcpRequest.SendDHCPReply(msgType, ip, replyOptions);
    }

    /// <summary>
    /// Renders bytes as uppercase hex followed by their text in parentheses, with non-printable
    /// bytes shown as spaces; e.g. {0x41, 0x0A} gives "410A (A )".
    /// </summary>
    private string ByteArrayToString(byte[] ar)
    {
        StringBuilder str = new();
        foreach (byte b in ar)
        {
            // 将单字节值转换为两位16进制字符串
            str.Append(b.ToString("X2"));
        }
        str.Append(" (");
        foreach (byte b in ar)
        {
            if (b>=32&&b<127)
            {
                str.Append(Encoding.ASCII.GetString(new[] { b }));
            }
            else
            {
                str.Append(" ");
            }
        }
        str.Append(")");
        return str.ToString();
    }
}
