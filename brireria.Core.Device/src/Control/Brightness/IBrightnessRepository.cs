/*
 * Declares the brightness operations of one device as get/set pairs: screen brightness,
 * BrightnessAcquicent, mode, and the automatic and timed adjustment solutions, plus a policy
 * setter. No call returns a value; each result arrives through its onResult callback, which may be
 * null.
 */
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.GatewayModel;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Brightness
{
    /// <summary>
    /// Brightness calls of one device.
    /// </summary>
    public interface IBrightnessRepository
    {
        void GetScreenBrightness(Action<ResultData<BrightValue>>? onResult);

        void SetScreenBrightness(BrightValue brightValue, Action<ResultData<BrightValue>>? onResult);

        void GetBrightnessAcquicent(Action<ResultData<BrightnessAcquicent>>? onResult);

        void SetBrightnessAcquicent(BrightnessAcquicent brightnessAcquicent, Action<ResultData<BrightnessAcquicent>>? onResult);

        void GetModel(Action<ResultData<BrightnessMode>>? onResult);

        void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>>? onResult);

        void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>>? onResult);

        void SetAutoAdjustSolution(AutoBrightSolution policy, Action<ResultData<AutoBrightSolution>>? onResult);

        void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>>? onResult);

        void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>>? onResult);

        /// <summary>
        /// The only call whose result carries no typed data; DemoBrightnessRepository reports
        /// success with null.
        /// </summary>
        void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>>? onResult);
    }
}
