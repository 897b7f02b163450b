/*
 * Base class for brightness repositories bound to one DeviceModel. The four concrete methods send
 * brightness value and environment-argument reads and writes to the GatewayProtocol singleton as
 * GET or POST on fixed v1 paths. Each passes the gateway's typed ResultData unchanged to the
 * optional callback. Mode, sensor policy, timing policy and the combined policy are abstract and
 * left to subclasses. A null onResult still sends the request, but its result is dropped.
 */
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.GatewayModel;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;

namespace brireria.Core.Device.Control.Brightness
{
    public abstract class BrightnessCommonRepository : BaseRepository, IBrightnessRepository
    {
        public BrightnessCommonRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// Reads the current screen brightness with a GET on the v1 brightness path; success and
        /// error results alike reach onResult exactly as the gateway built them.
        /// </summary>
        public virtual void GetScreenBrightness(Action<ResultData<BrightValue>>? onResult)
        {
            GatewayProtocol.Instance.GetAsync<BrightValue>(completed =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness");
        }

        /// <summary>
        /// Posts brightValue as the request body to the same path the getter reads, and the
        /// callback gets the gateway's result typed as BrightValue.
        /// </summary>
        public virtual void SetScreenBrightness(BrightValue brightValue, Action<ResultData<BrightValue>>? onResult)
        {
            GatewayProtocol.Instance.PostAsync<BrightValue>(completed =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness", data: brightValue);
        }

        /// <summary>
        /// GET on the environment-argument sub-path of brightness; the reply is deserialized as
        /// BrightnessAcquicent and forwarded without inspection.
        /// </summary>
        public virtual void GetBrightnessAcquicent(Action<ResultData<BrightnessAcquicent>>? onResult)
        {
            GatewayProtocol.Instance.GetAsync<BrightnessAcquicent>(completed =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness/env/arg");
        }

        /// <summary>
        /// POST of the given BrightnessAcquicent to the same environment-argument path used by the
        /// getter, with the result forwarded unchanged.
        /// </summary>
        public virtual void SetBrightnessAcquicent(BrightnessAcquicent brightnessAcquicent, Action<ResultData<BrightnessAcquicent>>? onResult)
        {
            GatewayProtocol.Instance.PostAsync<BrightnessAcquicent>(completed =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness/env/arg", data: brightnessAcquicent);
        }

        /// <summary>
        /// 获取当前画面校正、模式
        /// </summary>
        /// <param name="onResult"></param>
        public abstract void GetModel(Action<ResultData<BrightnessMode>>? onResult);

        /// <summary>
        /// 设置画面校正、模式
        /// </summary>
        /// <param name="model"></param>
        /// <param name="onResult"></param>
        public abstract void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>>? onResult);

        /// <summary>
        /// 获取传感器调节的策略
        /// </summary>
        /// <param name="onResult"></param>
        public abstract void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>>? onResult);

        /// <summary>
        /// 设置传感器调节的策略
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        public abstract void SetAutoAdjustSolution(AutoBrightSolution policy, Action<ResultData<AutoBrightSolution>>? onResult);

        /// <summary>
        /// 获取设置时间调节的策略
        /// </summary>
        /// <param name="onResult"></param>
        public abstract void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>>? onResult);

        /// <summary>
        /// 设置时间调节的策略
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        public abstract void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>>? onResult);

        /// <summary>
        /// 设置亮度策略 
        /// 外部使用这个的api, 不管是分段或是整体调节，都可以调用这个api.
        /// 有分段时设置感应策略，有时间条件时设置时间策略，两者都有时先设置感应，再设置时间
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        public abstract void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>>? onResult);
    }
}
