/*
 * Contract for turning UDP payload bytes into text and building outgoing packets.
 */
namespace Brireria.Base.Network;

public interface IUdpPackageConvert
{
    string OnParsePackage(byte[] buffer);
    byte[] OnCreatePackage(byte[] buffer = null, int offset = 0, int count = 0);
}
