using brireria.Core.Device.Model.Protocol;
using Newtonsoft.Json;

namespace brireria.Core.Device.Protocol
{
    /// <summary>
    /// Synchronous HTTPS GET whose whole body is deserialised into T. LAN devices and nodes ship
    /// self-signed certificates, so any certificate is accepted.
    /// </summary>
    public class HttpsProtocol
    {
        internal static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// A value that does not convert (e.g. an unknown enum name) leaves its member at its
        /// default instead of failing the whole body; malformed JSON still fails.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            Error = (_, e) => e.ErrorContext.Handled = e.ErrorContext.Error is not JsonReaderException
        };

        public static HttpsProtocol Instance { get; } = new HttpsProtocol();

        public ResultData<T> Get<T>(string url)
        {
            try
            {
                using var response = Client.Send(new HttpRequestMessage(HttpMethod.Get, url));
                using var reader = new StreamReader(response.Content.ReadAsStream());
                var body = reader.ReadToEnd();
                if (!response.IsSuccessStatusCode)
                {
                    return ResultData<T>.Error((int)response.StatusCode, response.ReasonPhrase, body);
                }
                return ResultData<T>.Success(JsonConvert.DeserializeObject<T>(body, _settings), response.ReasonPhrase, body);
            }
            catch (Exception ex)
            {
                return ResultData<T>.Error(-1, ex.Message);
            }
        }
    }
}
