namespace brireria.Core.Device.Model.Device
{
    /// <summary>
    /// Base of every device shown in the device tree.
    /// </summary>
    public abstract class BaseDeviceModel
    {
    }

    public enum DeviceType
    {
        RealDevice,
        VirtualDevice
    }

    /// <summary>
    /// A LAN display controller (or a virtual one), as found by the search.
    /// </summary>
    public class DeviceModel : BaseDeviceModel
    {
        public string Sn { get; set; } = "";

        /// <summary>
        /// Address the gateway calls.
        /// </summary>
        public string Ip { get; set; } = "";

        public DeviceType DeviceType { get; set; }

        public int TerminalEntrancePortHttps { get; set; }

        public int ModelId { get; set; }

        public string? Password { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Capability config of the device; null when unknown.
        /// </summary>
        public SFConfig? SFConfig { get; set; }
    }

    public class SFConfig
    {
        public ConfigInfo ConfigInfo { get; set; } = new ConfigInfo();
    }

    public class ConfigInfo
    {
        public CscParameters? CscParameters { get; set; }
    }

    /// <summary>
    /// Capability flags of the device.
    /// </summary>
    public class CscParameters
    {
        public bool? ScreenBrightness { get; set; }

        public bool? BrightnessPolicyAccess { get; set; }

        public bool? ColorTemperature { get; set; }
    }
}
