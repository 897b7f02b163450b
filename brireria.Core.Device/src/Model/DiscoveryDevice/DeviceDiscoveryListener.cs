using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Model.DiscoveryDevice
{
    /// <summary>
    /// Receives each device a search finds.
    /// </summary>
    public delegate void DeviceDiscoveryListener(DeviceModel device);
}
