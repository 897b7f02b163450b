/*
 * Serves the brightness interface for a virtual device with canned data. Each getter builds a
 * fresh default value (100 for screen brightness), each setter hands its argument straight back,
 * and every result is delivered through ToUiThread from the base repository.
 */
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.GatewayModel;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Brightness
{
    /// <summary>
    /// Fixed brightness values for virtual devices. No gateway call is made, so every request
    /// succeeds; setters echo their input without storing it.
    /// </summary>
    public class DemoBrightnessRepository : BaseRepository, IBrightnessRepository
    {
        /// <summary>
        /// The device model only goes to the base class; nothing here reads it.
        /// </summary>
        public DemoBrightnessRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public void GetScreenBrightness(Action<ResultData<BrightValue>>? onResult)
        {
            // Always 100, even after SetScreenBrightness, since nothing is kept: setting 40 and
            // then reading still gives 100.
            ToUiThread(onResult, ResultData<BrightValue>.Success(new BrightValue { Brightness = 100 }));
        }

        public void SetScreenBrightness(BrightValue brightValue, Action<ResultData<BrightValue>>? onResult)
        {
            ToUiThread(onResult, ResultData<BrightValue>.Success(brightValue));
        }

        public void GetBrightnessAcquicent(Action<ResultData<BrightnessAcquicent>>? onResult)
        {
            // A new default object on each call, so earlier setter calls leave no trace.
            ToUiThread(onResult, ResultData<BrightnessAcquicent>.Success(new BrightnessAcquicent()));
        }

        public void SetBrightnessAcquicent(BrightnessAcquicent brightnessAcquicent, Action<ResultData<BrightnessAcquicent>>? onResult)
        {
            // Echoes the argument, but a later GetBrightnessAcquicent still returns a new default
            // object.
            ToUiThread(onResult, ResultData<BrightnessAcquicent>.Success(brightnessAcquicent));
        }

        public void GetModel(Action<ResultData<BrightnessMode>>? onResult)
        {
            ToUiThread(onResult, ResultData<BrightnessMode>.Success(new BrightnessMode()));
        }

        public void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>>? onResult)
        {
            ToUiThread(onResult, ResultData<BrightnessMode>.Success(model));
        }

        public void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>>? onResult)
        {
            // Like the other getters, this returns a new default solution; SetAutoAdjustSolution
            // has no effect on it.
            ToUiThread(onResult, ResultData<AutoBrightSolution>.Success(new AutoBrightSolution()));
        }

        public void SetAutoAdjustSolution(AutoBrightSolution policy, Action<ResultData<AutoBrightSolution>>? onResult)
        {
            ToUiThread(onResult, ResultData<AutoBrightSolution>.Success(policy));
        }

        public void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>>? onResult)
        {
            ToUiThread(onResult, ResultData<TimesBrightSolution>.Success(new TimesBrightSolution()));
        }

        public void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>>? onResult)
        {
            ToUiThread(onResult, ResultData<TimesBrightSolution>.Success(policy));
        }

        public void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>>? onResult)
        {
            // The policy is ignored, and the success result carries no data.
            ToUiThread(onResult, ResultData<object>.Success(null));
        }
    }
}
