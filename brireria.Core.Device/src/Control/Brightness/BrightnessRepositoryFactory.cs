/*
 * Chooses the brightness repository for a device. A virtual device gets DemoBrightnessRepository.
 * A device whose HTTPS entrance port is 16674 gets BrightnessNewRepository only when its CSC
 * parameters grant BrightnessPolicyAccess. Every other case returns null, including inputs that
 * are not DeviceModel.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.Brightness
{
    class BrightnessRepositoryFactory
    {
        public static IBrightnessRepository? Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                if (deviceModel.DeviceType == DeviceType.VirtualDevice)
                {
                    return new DemoBrightnessRepository(deviceModel);
                }

                if (deviceModel.TerminalEntrancePortHttps == 16674)
                {
                    // Returns null when SFConfig or CscParameters is missing, or when both
                    // ScreenBrightness and BrightnessPolicyAccess are false.
                    if (deviceModel.SFConfig?.ConfigInfo.CscParameters == null
                        || (!(deviceModel.SFConfig?.ConfigInfo.CscParameters.ScreenBrightness ?? false)
                        && !(deviceModel.SFConfig?.ConfigInfo.CscParameters.BrightnessPolicyAccess ?? false)))
                    {
                        return null;
                    }

                    // ScreenBrightness true with BrightnessPolicyAccess false passes the check
                    // above but fails here, and falls through to null.
                    if (deviceModel.SFConfig?.ConfigInfo?.CscParameters?.BrightnessPolicyAccess ?? false)
                    {
                        return new BrightnessNewRepository(deviceModel);
                    }
                }
            }
            return null;
        }
    }
}
