using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.ColorTemperature
{
    /// <summary>
    /// Colour temperature in levels (0–2) through the gateway. The gateway result is forwarded
    /// unchanged, with no thread switch; the range is fixed by the protocol and reported on the
    /// calling thread.
    /// </summary>
    public class ColorTemperatureRepository : BaseRepository, IColorTemperatureRepository
    {
        public ColorTemperatureRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        protected virtual string Path => "/terminal/core/v1/color-temperature";

        protected virtual ColorTemperatureDataRange Range => new ColorTemperatureDataRange { MinValue = 0, MaxValue = 2 };

        public void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>>? onResult)
        {
            onResult?.Invoke(ResultData<ColorTemperatureDataRange>.Success(Range));
        }

        public void GetColorTemperature(Action<ResultData<ColorTemperatureData>>? onResult)
        {
            GatewayProtocol.Instance.GetAsync<ColorTemperatureData>(completed =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, Path);
        }

        public void SetColorTemperature(ColorTemperatureData colorTemperatureData, Action<ResultData<ColorTemperatureData>>? onResult)
        {
            GatewayProtocol.Instance.PostAsync<ColorTemperatureData>(completed =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, Path, data: colorTemperatureData);
        }
    }
}
