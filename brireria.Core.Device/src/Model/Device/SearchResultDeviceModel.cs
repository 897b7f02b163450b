namespace brireria.Core.Device.Model.Device
{
    /// <summary>
    /// JSON a device sends in reply to a UDP search; the address is taken from the datagram.
    /// </summary>
    public class SearchResultDeviceModel
    {
        public string Sn { get; set; } = "";

        public int ModelId { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int TerminalEntrancePortHttps { get; set; }

        public SFConfig? SFConfig { get; set; }
    }
}
