/*
 * Declares a device's colour temperature calls, which read the supported range, read the current
 * value or set a new one, each reporting through a nullable onResult callback.
 */
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.ColorTemperature
{
    /// <summary>
    /// Colour temperature calls of one device.
    /// </summary>
    public interface IColorTemperatureRepository
    {
        void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>>? onResult);

        void GetColorTemperature(Action<ResultData<ColorTemperatureData>>? onResult);

        void SetColorTemperature(ColorTemperatureData colorTemperatureData, Action<ResultData<ColorTemperatureData>>? onResult);
    }
}
