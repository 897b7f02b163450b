using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Util
{
    public static class DeviceModelConvert
    {
        /// <summary>
        /// A device found by the UDP search, at the address its reply came from.
        /// </summary>
        public static DeviceModel DeviceModelBySearch(SearchResultDeviceModel model, string ipAddress)
        {
            return new DeviceModel
            {
                Sn = model.Sn,
                Ip = ipAddress,
                DeviceType = DeviceType.RealDevice,
                TerminalEntrancePortHttps = model.TerminalEntrancePortHttps,
                ModelId = model.ModelId,
                Width = model.Width,
                Height = model.Height,
                SFConfig = model.SFConfig
            };
        }
    }
}
