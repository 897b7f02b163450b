/*
 * Brightness repository that talks to the device gateway. Mode reads and writes use a v2 endpoint.
 * Sensor (auto) and timing policies use v1 endpoints. GetModel translates the v2 reply type into
 * BrightnessMode. SetBrightnessPolicy is the combined entry point. It splits a BrightSolution into
 * an auto policy built from its segments and a timing policy built from its timing conditions,
 * then posts one or both. When both are present the two posts are chained, so the timing request
 * is only issued from inside the auto request's callback. Each branch reports through onResult
 * from one place, as ResultData<object> with code 0 or -1 and no data.
 */
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.GatewayModel;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Linq;

namespace brireria.Core.Device.Control.Brightness
{
    public class BrightnessNewRepository : BrightnessCommonRepository
    {
        public BrightnessNewRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public override void GetModel(Action<ResultData<BrightnessMode>>? onResult)
        {
            GatewayProtocol.Instance.GetAsync<BrightnessNewMode>(completed =>
            {
                // DeviceModel?.Sn keeps the log line from throwing if DeviceModel is null; the
                // gateway's message is logged whether or not the call succeeded.
                Brireria.Base.Log.NLogHelper.LogInfo(Brireria.Base.Log.LogModuleType.ColorTemperature, DeviceModel?.Sn + " 获取亮度模式 V2 msg:" + completed.Message);
                // Success needs both IsSuccess and non-null Data, so a successful reply with an
                // empty body becomes an Error carrying the gateway's code. Only AdjustModel is
                // copied into the BrightnessMode handed to the caller, together with the original
                // message, data and sn.
                onResult?.Invoke(completed.IsSuccess && completed.Data != null ? ResultData<BrightnessMode>.Success(new BrightnessMode
                {
                    AdjustModel = completed.Data.AdjustModel
                }, completed.OriginalMessage, completed.OriginalData, completed.Sn) : ResultData<BrightnessMode>.Error(completed.Code, completed.OriginalMessage, completed.OriginalData, completed.Sn));
            }, DeviceModel, "/terminal/core/v2/brightness/mode");
        }

        public override void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>>? onResult)
        {
            // The v2 endpoint is sent a BrightnessNewMode holding only AdjustModel copied from the
            // caller's BrightnessMode.
            var newMode = new BrightnessNewMode()
            {
                AdjustModel = model.AdjustModel
            };
            // The reply is read as BrightnessMode even though the request body is a
            // BrightnessNewMode.
            GatewayProtocol.Instance.PostAsync<BrightnessMode>((completed) =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v2/brightness/mode", data: newMode);
        }

        /// <summary>
        /// Sensor-policy read on the v1 auto-policy path; this is the same path SetBrightnessPolicy
        /// posts segment-based policies to.
        /// </summary>
        public override void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>>? onResult)
        {
            GatewayProtocol.Instance.GetAsync<AutoBrightSolution>((completed) =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness/auto-policy");
        }

        /// <summary>
        /// Posts the sensor policy as given, with no merging with any timing policy; the result is
        /// forwarded unchanged.
        /// </summary>
        public override void SetAutoAdjustSolution(AutoBrightSolution policy, Action<ResultData<AutoBrightSolution>>? onResult)
        {
            GatewayProtocol.Instance.PostAsync<AutoBrightSolution>((completed) =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness/auto-policy", data: policy);
        }

        /// <summary>
        /// Timing-policy read on the v1 timing-policy path; the result is passed through.
        /// </summary>
        public override void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>>? onResult)
        {
            GatewayProtocol.Instance.GetAsync<TimesBrightSolution>((completed) =>
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness/timing-policy");
        }

        /// <summary>
        /// Posts the timing policy as given to the same path SetBrightnessPolicy uses for timing
        /// conditions.
        /// </summary>
        public override void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>>? onResult)
        {
            GatewayProtocol.Instance.PostAsync<TimesBrightSolution>((completed) => 
            {
                onResult?.Invoke(completed);
            }, DeviceModel, "/terminal/core/v1/brightness/timing-policy", data: policy);
        }

        public override void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>>? onResult)
        {
            // False when policy, SegmentConfig or Segments is null, or when the list is empty.
            bool hasSegments = policy?.SegmentConfig?.Segments != null && policy.SegmentConfig.Segments.Count > 0;
            // Only conditions of TYPE_TIMING count; a policy whose conditions are all TYPE_AUTO
            // leaves this false.
            bool hasTiming = policy?.Conditions != null && policy.Conditions.Any(x => x.ConditionType == ConditionType.TYPE_TIMING);

            // Nothing to send, so success is reported at once with no gateway call; a null policy
            // ends here too.
            if (!hasSegments && !hasTiming)
            {
                onResult?.Invoke(ResultData<object>.Success(null));
                return;
            }
            // Reaching this branch means hasTiming is true, so policy and Conditions are known to
            // be non-null.
            if (!hasSegments)
            {
                // Each timing condition becomes a TimeCondition whose brightness is the first Args
                // entry, for example Args [80, 20] gives 80. It falls back to 0 when Args is null
                // or empty.
                var timesPolicy = new TimesBrightSolution
                {
                    Conditions = policy.Conditions.Where(x => x.ConditionType == ConditionType.TYPE_TIMING)
                        .Select(x => new TimeCondition
                        {
                            Cron = x.Cron,
                            StartTime = x.StartTime,
                            EndTime = x.EndTime,
                            ScreenBrightness = x.Args?.FirstOrDefault() ?? 0,
                            Enable = x.IsConditionEnable,
                        }).ToList()
                };
                GatewayProtocol.Instance.PostAsync<TimesBrightSolution>((timesResult) =>
                {
                    // The code is 0 when the timing post succeeded, otherwise -1. Data is always
                    // null, while the message, original data and sn come from the gateway reply.
                    onResult?.Invoke(ResultData<object>.Create(timesResult.IsSuccess ? 0 : -1, null,
                        timesResult.OriginalMessage, timesResult.OriginalData, timesResult.Sn));
                }, DeviceModel, "/terminal/core/v1/brightness/timing-policy", data: timesPolicy);
            }
            else if (hasTiming)
            {
                // 两个都设置的时候，先设置感应，再设置时间
                var autoPolicy = new AutoBrightSolution
                {
                    SegmentList = policy.SegmentConfig?.Segments?.ToList() ?? new System.Collections.Generic.List<Segment>(),
                    OpticalFailureInfo = policy.SegmentConfig?.OpticalFailureInfo,
                    StartTime = policy.Conditions.FirstOrDefault(x => x.ConditionType == ConditionType.TYPE_AUTO)?.StartTime,
                    EndTime = policy.Conditions.FirstOrDefault(x => x.ConditionType == ConditionType.TYPE_AUTO)?.EndTime
                };
                // Built with the same mapping as the timing-only branch: TYPE_TIMING conditions
                // only, with the first Args value as brightness.
                var timesPolicy = new TimesBrightSolution
                {
                    Conditions = policy.Conditions.Where(x => x.ConditionType == ConditionType.TYPE_TIMING)
                        .Select(x => new TimeCondition
                        {
                            Cron = x.Cron,
                            StartTime = x.StartTime,
                            EndTime = x.EndTime,
                            ScreenBrightness = x.Args?.FirstOrDefault() ?? 0,
                            Enable = x.IsConditionEnable,
                        }).ToList()
                };

                // The combined code is 0 only if both posts succeeded. Message, data and sn come
                // from the auto reply when it failed, otherwise from the timing reply. For
                // example, if auto fails and timing succeeds, the caller sees -1 with the auto
                // failure's message.
                GatewayProtocol.Instance.PostAsync<AutoBrightSolution>((autoResult) =>
                {
                    // 不考虑失败的情况
                    GatewayProtocol.Instance.PostAsync<TimesBrightSolution>(result =>
                        {
                            // 不管是感应设置成功，还是时间被设置成功都返回。
                            onResult?.Invoke(ResultData<object>.Create(autoResult.IsSuccess && result.IsSuccess ? 0 : -1, null,
                                autoResult.IsSuccess ? result.OriginalMessage : autoResult.OriginalMessage, autoResult.IsSuccess ? result.OriginalData : autoResult.OriginalData, autoResult.IsSuccess ? result.Sn : autoResult.Sn));
                        }, DeviceModel, "/terminal/core/v1/brightness/timing-policy", data: timesPolicy);
                }, DeviceModel, "/terminal/core/v1/brightness/auto-policy", data: autoPolicy);
            }
            else
            {
                // Segments are copied into a new list. StartTime and EndTime come from the first
                // TYPE_AUTO condition and stay null when there is none. Conditions is accessed
                // with ?. here because this branch allows it to be null.
                var autoPolicy = new AutoBrightSolution
                {
                    SegmentList = policy.SegmentConfig?.Segments?.ToList() ?? new System.Collections.Generic.List<Segment>(),
                    OpticalFailureInfo = policy.SegmentConfig?.OpticalFailureInfo,
                    StartTime = policy.Conditions?.FirstOrDefault(x => x.ConditionType == ConditionType.TYPE_AUTO)?.StartTime,
                    EndTime = policy.Conditions?.FirstOrDefault(x => x.ConditionType == ConditionType.TYPE_AUTO)?.EndTime
                };
                // A single auto-policy post, with its outcome mapped to 0 or -1 and no data.
                GatewayProtocol.Instance.PostAsync<AutoBrightSolution>((autoResult) =>
                {
                    onResult?.Invoke(ResultData<object>.Create(autoResult.IsSuccess ? 0 : -1, null,
                        autoResult.OriginalMessage, autoResult.OriginalData, autoResult.Sn));
                }, DeviceModel, "/terminal/core/v1/brightness/auto-policy", data: autoPolicy);
            }

        }
    }
}
