using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// The envelope of every cloud answer: code 0 is success, data the payload.
    /// </summary>
    public class CloudResponse<T>
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }

        [JsonProperty("data")]
        public T? Data { get; set; }
    }

    /// <summary>
    /// The answer of token sign-in and token refresh (tokens and user name), and of user info (name only).
    /// </summary>
    public class CloudLoginResponse
    {
        [JsonProperty("accessToken")]
        public string? AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string? RefreshToken { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }
    }

    /// <summary>
    /// The body of password sign-in (user name, password, code), token sign-in (token) and token refresh (refresh token).
    /// </summary>
    public class CloudLoginRequest
    {
        [JsonProperty("userName")]
        public string? UserName { get; set; }

        [JsonProperty("password")]
        public string? Password { get; set; }

        [JsonProperty("code")]
        public string? Code { get; set; }

        [JsonProperty("token")]
        public string? Token { get; set; }

        [JsonProperty("refreshToken")]
        public string? RefreshToken { get; set; }
    }
}
