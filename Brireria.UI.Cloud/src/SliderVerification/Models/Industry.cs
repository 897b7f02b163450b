/*
 * Holds an industry code and its display text as JSON-bound strings that default to empty, plus a
 * copy method that replaces only the fields it is given.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Models
{
    /// <summary>
    /// 行业信息
    /// </summary>
    public class Industry
    {
        /// <summary>
        /// 行业代码
        /// </summary>
        [JsonProperty("industryCode")]
        public string IndustryCode { get; set; } = string.Empty;

        /// <summary>
        /// 行业文本
        /// </summary>
        [JsonProperty("industryText")]
        public string IndustryText { get; set; } = string.Empty;

        /// <summary>
        /// 创建隔离副本
        /// </summary>
        public Industry CopyWith(
            string? industryCode = null,
            string? industryText = null)
        {
            // Null arguments keep the current values; for example CopyWith(industryText: "x")
            // keeps IndustryCode and changes only the text.
            return new Industry
            {
                IndustryCode = industryCode ?? IndustryCode,
                IndustryText = industryText ?? IndustryText
            };
        }
    }
}
