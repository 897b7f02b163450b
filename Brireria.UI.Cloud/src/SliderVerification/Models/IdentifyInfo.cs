/*
 * Holds a user's identity fields (country code, email, mobile phone, name), each bound to a
 * camel-case JSON key and defaulting to an empty string, and can produce a changed copy.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Models
{
    /// <summary>
    /// 身份信息
    /// </summary>
    public class IdentifyInfo
    {
        /// <summary>
        /// 国家代码
        /// </summary>
        [JsonProperty("countryCode")]
        public string CountryCode { get; set; } = string.Empty;

        /// <summary>
        /// 邮箱
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// 手机号
        /// </summary>
        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; } = string.Empty;

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 创建隔离副本
        /// </summary>
        public IdentifyInfo CopyWith(
            string? countryCode = null,
            string? email = null,
            string? mobilePhone = null,
            string? name = null)
        {
            // Each null argument keeps this instance's value, so no field can be cleared to null
            // through this method; pass an empty string instead. The result is a new object, and
            // this one is left unchanged.
            return new IdentifyInfo
            {
                CountryCode = countryCode ?? CountryCode,
                Email = email ?? Email,
                MobilePhone = mobilePhone ?? MobilePhone,
                Name = name ?? Name
            };
        }
    }
}
