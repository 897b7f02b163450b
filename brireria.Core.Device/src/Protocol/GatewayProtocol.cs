/*
 * Sends one HTTPS request to a device gateway and gives the caller a ResultData built from the
 * JSON envelope of the reply. GetAsync and PostAsync start SendAsync without awaiting it.
 * SendAsync builds the URL from the device's IP and HTTPS port, serializes a body only for POST,
 * reads the reply as text, then unwraps code, message and data. Any exception during the request
 * or parsing becomes an error result with code -1, and the callback then runs in its own guarded
 * step.
 */
using Brireria.Base.Log;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace brireria.Core.Device.Protocol
{
    /// <summary>
    /// Envelope of every gateway reply: code 0 means success, data is the model of the path.
    /// </summary>
    public class GatewayEnvelope
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }

        [JsonProperty("data")]
        public JToken? Data { get; set; }
    }

    /// <summary>
    /// Calls the device gateway at https://{ip}:{TerminalEntrancePortHttps}{path} with JSON bodies.
    /// The callback runs exactly once, with a result, on every outcome, on whatever thread the
    /// call completes on.
    /// </summary>
    public class GatewayProtocol
    {
        /// <summary>
        /// DateParseHandling.None keeps date-like strings in data as strings, so the raw text
        /// passed on and the values converted to T are the ones the gateway sent.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static GatewayProtocol Instance { get; } = new GatewayProtocol();

        public void GetAsync<T>(Action<ResultData<T>> onCompleted, DeviceModel device, string path)
        {
            _ = SendAsync(onCompleted, device, HttpMethod.Get, path, null);
        }

        public void PostAsync<T>(Action<ResultData<T>> onCompleted, DeviceModel device, string path, object? data = null)
        {
            _ = SendAsync(onCompleted, device, HttpMethod.Post, path, data);
        }

        private static async Task SendAsync<T>(Action<ResultData<T>> onCompleted, DeviceModel device, HttpMethod method, string path, object? data)
        {
            ResultData<T> result;
            try
            {
                using var request = new HttpRequestMessage(method, $"https://{device.Ip}:{device.TerminalEntrancePortHttps}{path}");
                if (method == HttpMethod.Post)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                }
                using var response = await HttpsProtocol.Client.SendAsync(request).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var envelope = JsonConvert.DeserializeObject<GatewayEnvelope>(body, _settings);
                // A body of empty text or the JSON literal null yields no envelope, so the HTTP
                // status and reason become the error code and message.
                if (envelope == null)
                {
                    result = ResultData<T>.Error((int)response.StatusCode, response.ReasonPhrase, body, device.Sn);
                }
                else
                {
                    // Missing data and an explicit JSON null both give default(T) without any
                    // conversion, so a success code can arrive with no value.
                    var value = envelope.Data == null || envelope.Data.Type == JTokenType.Null ? default : envelope.Data.ToObject<T>();
                    result = ResultData<T>.Create(envelope.Code, value, envelope.Message, envelope.Data?.ToString(Formatting.None), device.Sn);
                }
            }
            catch (Exception ex)
            {
                // device may itself be null here, which is why the serial number is read with ?.
                result = ResultData<T>.Error(-1, ex.Message, null, device?.Sn);
            }

            // Kept outside the first try so that an exception thrown by the callback is only
            // logged and never leads to a second, error invocation.
            try
            {
                onCompleted?.Invoke(result);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("GatewayProtocol callback error " + path, ex);
            }
        }
    }
}
