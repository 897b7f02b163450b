using System;

namespace Brireria.UI.Cloud.SliderVerification.Views
{
    /// <summary>
    /// 滑块验证结果事件参数
    /// </summary>
    public class SliderVerificationEventArgs : EventArgs
    {
        /// <summary>
        /// 验证是否成功
        /// </summary>
        public bool Success { get; set; }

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
