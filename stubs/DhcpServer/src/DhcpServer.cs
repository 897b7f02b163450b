// Stand-in for the DHCP server library the code names (namespace DotNetProjects.DhcpServer):
// only the members that 002 calls. SURFACE ONLY: the protocol work is filled in by issue 2.
using System.Net;
using System.Net.NetworkInformation;

namespace DotNetProjects.DhcpServer;

public enum DHCPMsgType : byte
{
    DHCPDISCOVER = 1,
    DHCPOFFER = 2,
    DHCPREQUEST = 3,
    DHCPDECLINE = 4,
    DHCPACK = 5,
    DHCPNAK = 6,
    DHCPRELEASE = 7,
    DHCPINFORM = 8
}

public enum DHCPOption : byte
{
    SubnetMask = 1,
    Router = 3,
    DomainNameServer = 6,
    HostName = 12,
    VendorSpecificInformation = 43,
    RequestedIPAddress = 50,
    IPAddressLeaseTime = 51,
    DHCPMessageType = 53,
    ServerIdentifier = 54,
    ParameterRequestList = 55,
    End = 255
}

public class DHCPReplyOptions
{
    public IPAddress? SubnetMask { get; set; }
    public IPAddress? RouterIP { get; set; }
    public IPAddress? ServerIdentifier { get; set; }
    public int IPAddressLeaseTime { get; set; }
    public IPAddress[]? DomainNameServers { get; set; }
    public Dictionary<DHCPOption, byte[]> OtherRequestedOptions { get; } = new();
}

public class DHCPRequest
{
    public DHCPMsgType GetMsgType() => throw new NotImplementedException();
    public Dictionary<DHCPOption, byte[]> GetAllOptions() => throw new NotImplementedException();
    public DHCPOption[]? GetRequestedOptionsList() => throw new NotImplementedException();
    public byte[]? GetOptionData(DHCPOption option) => throw new NotImplementedException();
    public byte[] GetChaddr() => throw new NotImplementedException();
    public void SendDHCPReply(DHCPMsgType msgType, IPAddress ip, DHCPReplyOptions replyOptions, DHCPOption[]? forcedOptions = null) => throw new NotImplementedException();
}

public class DHCPServer : IDisposable
{
    public DHCPServer(IPAddress address) { }
    public event Action<DHCPRequest>? OnDataReceived;
    public IPAddress BroadcastAddress { get; set; } = IPAddress.Broadcast;
    public NetworkInterface? SendDhcpAnswerNetworkInterface { get; set; }
    public void Start() => throw new NotImplementedException();
    public void Dispose() { }
}
