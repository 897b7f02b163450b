/*
 * Chooses the color temperature repository. Virtual devices get the demo repository. Port-16674
 * devices get ColorTemperatureNewRepository when the CSC ColorTemperature flag is set, otherwise
 * ColorTemperatureRepository. Anything else returns null.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.ColorTemperature
{
    class ColorTemperatureRepositoryFactory
    {
        public static IColorTemperatureRepository? Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                if (deviceModel.DeviceType == DeviceType.VirtualDevice)
                {
                    return new DemoColorTemperatureRepository(deviceModel);
                }

                if (deviceModel.TerminalEntrancePortHttps == 16674)
                {
                    // Unlike the brightness factory, a missing SFConfig or CscParameters does not
                    // yield null here; it falls through to ColorTemperatureRepository.
                    if (deviceModel.SFConfig?.ConfigInfo.CscParameters != null && (deviceModel.SFConfig?.ConfigInfo.CscParameters.ColorTemperature ?? false))
                    {
                        return new ColorTemperatureNewRepository(deviceModel);
                    }
                    return new ColorTemperatureRepository(deviceModel);
                }
            }
            return null;
        }
    }
}
