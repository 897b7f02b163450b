/*
 * Answers color temperature calls for a virtual device locally, without any gateway request. The
 * range depends on the device's CSC ColorTemperature flag. The current value is a constant, and a
 * set simply echoes its input. Nothing is stored between calls.
 */
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using System;

namespace brireria.Core.Device.Control.ColorTemperature
{
    public class DemoColorTemperatureRepository : BaseRepository, IColorTemperatureRepository
    {
        public DemoColorTemperatureRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// With the ColorTemperature flag set the range is 2000 to 10000. Without it, including
        /// when SFConfig or CscParameters is null, the range is 0 to 2.
        /// </summary>
        public void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>>? onResult)
        {
            if (DeviceModel.SFConfig?.ConfigInfo.CscParameters != null && (DeviceModel.SFConfig?.ConfigInfo.CscParameters.ColorTemperature ?? false))
            {
                // The range is delivered directly on the calling thread, whereas the get and set
                // methods hand their result to ToUiThread.
                onResult?.Invoke(ResultData<ColorTemperatureDataRange>.Success(new ColorTemperatureDataRange
                {
                    MaxValue = 10000,
                    MinValue = 2000
                }));
            }
            else
            {
                onResult?.Invoke(ResultData<ColorTemperatureDataRange>.Success(new ColorTemperatureDataRange
                {
                    MaxValue = 2,
                    MinValue = 0
                }));
            }
        }

        public void GetColorTemperature(Action<ResultData<ColorTemperatureData>>? onResult)
        {
            // Always reports 6500, whatever value an earlier SetColorTemperature passed in.
            ToUiThread(onResult, ResultData<ColorTemperatureData>.Success(new ColorTemperatureData()
            {
                Value = 6500
            }));
        }

        public void SetColorTemperature(ColorTemperatureData colorTemperatureData, Action<ResultData<ColorTemperatureData>>? onResult)
        {
            // Reports success with the very object the caller supplied.
            ToUiThread(onResult, ResultData<ColorTemperatureData>.Success(colorTemperatureData));
        }
    }
}
