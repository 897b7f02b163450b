using System.Net.Http.Headers;
using System.Text;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.BLL.Cloud.Login.Models;
using Config;

namespace Brireria.BLL.Cloud.Login.Services
{
    /// <summary>
    /// The cloud node's paths (each defined here once) and the HTTPS calls to them. A node ships a
    /// self-signed certificate, so any certificate is accepted.
    /// </summary>
    public static class CloudApi
    {
        public const string LoginByPasswordPath = "/api/v1/login/password";
        public const string LoginByTokenPath = "/api/v1/login/token";
        public const string LogoutPath = "/api/v1/logout";
        public const string RefreshTokenPath = "/api/v1/token/refresh";
        public const string UserInfoPath = "/api/v1/user/info";
        public const string PointsBalancePath = "/api/v1/points/balance";
        public const string PointsDetailPath = "/api/v1/points/detail";
        public const string WatermarkPath = "/api/v1/aigc/watermark";
        public const string AigcWaitStatusPath = "/api/v1/aigc/wait/status";
        public const string AigcWaitCancelPath = "/api/v1/aigc/wait/cancel";
        public const string ServerNodesPath = "/api/v1/nodes";

        /// <summary>
        /// The sign-in page on the platform site.
        /// </summary>
        public const string BrowserLoginPath = "/login";

        private static readonly HttpClient Client = new(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        }) { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Calls the signed-in user's node with the user's token; default when nobody is signed in.
        /// </summary>
        public static Task<T?> SendAsUserAsync<T>(HttpMethod method, string pathAndQuery, object? body = null)
        {
            var user = CommonAppConfig.CloudUserInfo;
            if (!CommonAppConfig.IsCloudUserLogined || user?.IsUserTokenValid != true || string.IsNullOrEmpty(user.NodeHost))
            {
                return Task.FromResult<T?>(default);
            }

            return SendAsync<T>(method, user.NodeHost, pathAndQuery, body, user.UserToken!.AccessToken);
        }

        /// <summary>
        /// Sends body as JSON to https://host + pathAndQuery; the answer's data when the node answers
        /// with code 0, else default (failures are logged, not thrown).
        /// </summary>
        public static async Task<T?> SendAsync<T>(HttpMethod method, string host, string pathAndQuery, object? body, string? token)
        {
            try
            {
                using var request = new HttpRequestMessage(method, "https://" + host + pathAndQuery);
                if (body != null)
                {
                    request.Content = new StringContent(iJsonConvert.SerializeObject(body)!, Encoding.UTF8, "application/json");
                }

                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                using var response = await Client.SendAsync(request);
                var result = iJsonConvert.DeserializeObject<CloudResponse<T>>(await response.Content.ReadAsStringAsync());
                if (response.IsSuccessStatusCode && result?.Code == 0)
                {
                    return result.Data;
                }

                NLogHelper.LogWarn(LogModuleType.Cloud, $"{method} {pathAndQuery} refused: {(int)response.StatusCode} {result?.Message}");
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.Cloud, $"{method} {pathAndQuery} failed", e);
            }

            return default;
        }
    }
}
