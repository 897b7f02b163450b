using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// The AI watermark setting of the signed-in user.
    /// </summary>
    public class WatermarkResponse
    {
        [JsonProperty("isWatermarkEnabled")]
        public bool IsWatermarkEnabled { get; set; }

        /// <summary>
        /// 0 bottom-right, 1 bottom-left, 2 top-right, 3 top-left.
        /// </summary>
        [JsonProperty("watermarkPosition")]
        public int WatermarkPosition { get; set; }
    }
}
