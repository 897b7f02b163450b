namespace Brireria.Base.Network.Udp;

/// <summary>
/// Frames the UDP search packets: 0xAA 0x55, payload length (2 bytes, big-endian), then the
/// UTF-8 JSON payload. A search request is a frame with no payload; a device answers with its
/// description as the payload.
/// </summary>
public class UdpPackageConvert : IUdpPackageConvert
{
    private const int HeaderLength = 4;

    /// <summary>
    /// The JSON payload; "" for an empty frame or anything that is not a frame.
    /// </summary>
    public string OnParsePackage(byte[] buffer)
    {
        if (buffer == null || buffer.Length < HeaderLength || buffer[0] != 0xAA || buffer[1] != 0x55
            || (buffer[2] << 8 | buffer[3]) != buffer.Length - HeaderLength)
        {
            return "";
        }
        return System.Text.Encoding.UTF8.GetString(buffer, HeaderLength, buffer.Length - HeaderLength);
    }

    public byte[] OnCreatePackage(byte[] buffer = null, int offset = 0, int count = 0)
    {
        var package = new byte[HeaderLength + (buffer == null ? 0 : count)];
        package[0] = 0xAA;
        package[1] = 0x55;
        package[2] = (byte)(package.Length - HeaderLength >> 8);
        package[3] = (byte)(package.Length - HeaderLength);
        if (buffer != null)
        {
            Array.Copy(buffer, offset, package, HeaderLength, count);
        }
        return package;
    }
}
