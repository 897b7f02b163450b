/*
 * Carries the outcome of a slider check (success flag, token and message) to subscribers as event
 * data, stamped with the time it was created.
 */
using System;

namespace Brireria.UI.Cloud.SliderVerification.ViewModels
{

    /// <summary>
    /// 滑块验证结果事件参数
    /// </summary>
    public class SliderVerificationResult : EventArgs
    {
        /// <summary>
        /// 验证是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Copies Success, Token and Message from the view's event args, but sets Timestamp to the
        /// time of this conversion rather than taking the source's Timestamp.
        /// </summary>
        public static SliderVerificationResult FromEventArgs(Views.SliderVerificationEventArgs e) => new SliderVerificationResult
        {
            Success = e.Success,
            Token = e.Token,
            Message = e.Message,
            Timestamp = DateTime.Now
        };
        /// <summary>
        /// 验证令牌（用于服务端验证）
        /// </summary>
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// 验证消息
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 验证时间戳
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.Now;
    }
}
