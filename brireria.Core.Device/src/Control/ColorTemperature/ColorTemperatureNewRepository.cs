using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.ColorTemperature
{
    /// <summary>
    /// Colour temperature in Kelvin (2000–10000) on the v2 endpoint, for devices whose config
    /// enables colour temperature.
    /// </summary>
    public class ColorTemperatureNewRepository : ColorTemperatureRepository
    {
        public ColorTemperatureNewRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        protected override string Path => "/terminal/core/v2/color-temperature";

        protected override ColorTemperatureDataRange Range => new ColorTemperatureDataRange { MinValue = 2000, MaxValue = 10000 };
    }
}
