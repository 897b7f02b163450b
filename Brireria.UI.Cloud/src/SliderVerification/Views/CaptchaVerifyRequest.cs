/*
 * Defines the JSON message a web page posts to the host: a method name, an optional callback, and
 * parameters whose captchaVerifyParam field is itself a JSON string holding the scene id, certify
 * id, device token and data.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Views
{
    public class CaptchaVerifyRequest
    {
        [JsonProperty("method")]
        public string? Method { get; set; }

        [JsonProperty("params")]
        public CaptchaVerifyParams? Params { get; set; }

        [JsonProperty("callback")]
        public string? Callback { get; set; }
    }

    public class CaptchaVerifyParams
    {
        [JsonProperty("captchaVerifyParam")]
        public string? CaptchaVerifyParam { get; set; }

        [JsonProperty("callBackName")]
        public string? CallBackName { get; set; }

        // 获取解析后的对象
        [JsonIgnore]
        public CaptchaVerifyParamData? CaptchaVerifyData
        {
            // Parses the string again on every read, so edits to a returned object are lost unless
            // it is assigned back through the setter; an empty string or text that fails to parse
            // yields null rather than an exception.
            get
            {
                if (string.IsNullOrEmpty(CaptchaVerifyParam))
                    return null;

                try
                {
                    return JsonConvert.DeserializeObject<CaptchaVerifyParamData>(CaptchaVerifyParam);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                CaptchaVerifyParam = value != null ? JsonConvert.SerializeObject(value) : null;
            }
        }
    }

    // 内层数据结构
    public class CaptchaVerifyParamData
    {
        [JsonProperty("sceneId")]
        public string? SceneId { get; set; }

        [JsonProperty("certifyId")]
        public string? CertifyId { get; set; }

        [JsonProperty("deviceToken")]
        public string? DeviceToken { get; set; }

        [JsonProperty("data")]
        public string? Data { get; set; }
    }
}
