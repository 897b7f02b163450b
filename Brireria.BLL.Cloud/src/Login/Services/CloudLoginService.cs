/*
 * Keeps the cloud sign-in state. It signs a user in on a node by password or by a one-time token,
 * renews the access token, refreshes the user's name and signs out. Every path ends in SetUser,
 * which saves the user through CloudConfigSp and then sets the static CommonAppConfig members, so
 * all instances and listeners see the same user. Password sign-in trades the credentials for a
 * token and then goes through LoginByKeyAndTokenAsync. Browser sign-in only records the node; the
 * token arrives later through that same method.
 */
using System.Diagnostics;
using Brireria.Base.Log;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.Core.CommonConfig.Config;
using Config;
using Config.Models;

namespace Brireria.BLL.Cloud.Login.Services
{
    public class CloudLoginService : ILoginService
    {
        /// <summary>
        /// Host of the node chosen last (browser or form sign-in); shared by every instance.
        /// </summary>
        private static string? _chosenNodeHost;

        /// <summary>
        /// Takes up the stored user (and its node) when none is known yet, so a sign-in outlives a restart.
        /// </summary>
        public CloudLoginService()
        {
            if (CommonAppConfig.CloudUserInfo == null)
            {
                var saved = CloudConfigSp.GetInstance().GetUserInfo();
                CommonAppConfig.IsCloudUserLogined = saved.IsUserTokenValid;
                CommonAppConfig.CloudUserInfo = saved;
            }
        }

        /// <summary>
        /// Both the flag and the token's own validity must hold. A user kept after logout counts as
        /// signed out because SetUser cleared the flag.
        /// </summary>
        public bool IsLoggedIn()
        {
            return CommonAppConfig.IsCloudUserLogined && CommonAppConfig.CloudUserInfo?.IsUserTokenValid == true;
        }

        public CloudUserInfo? GetCurrentUser()
        {
            return IsLoggedIn() ? CommonAppConfig.CloudUserInfo : null;
        }

        public async Task LogoutAsync()
        {
            // The node and name are read before the call so the signed-out user saved afterwards
            // still carries them. A later token sign-in with no key can then fall back to that
            // node.
            var user = CommonAppConfig.CloudUserInfo;
            await CloudApi.SendAsUserAsync<bool>(HttpMethod.Post, CloudApi.LogoutPath);
            // The token is dropped even when the node could not be told.
            SetUser(new CloudUserInfo { NodeHost = user?.NodeHost, UserName = user?.UserName }, false);
        }

        public async Task<bool> LoginByKeyAndTokenAsync(string? key, string token)
        {
            // An empty key picks the node chosen last in this process, then the stored user's
            // node. For example, key null after GotoBrowserLoginPage(node A) gives A's host. A
            // non-empty key is used as the host itself.
            var host = string.IsNullOrEmpty(key) ? _chosenNodeHost ?? CommonAppConfig.CloudUserInfo?.NodeHost : key;
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(token))
            {
                return false;
            }

            var result = await CloudApi.SendAsync<CloudLoginResponse>(HttpMethod.Post, host, CloudApi.LoginByTokenPath, new CloudLoginRequest { Token = token }, null);
            // A response with no access token counts as failure and leaves the current user as it
            // was.
            if (string.IsNullOrEmpty(result?.AccessToken))
            {
                return false;
            }

            // The new user replaces the old one wholesale, so no earlier node, name or token
            // survives.
            SetUser(new CloudUserInfo
            {
                NodeHost = host,
                UserName = result.Name,
                UserToken = new CloudUserToken { AccessToken = result.AccessToken, RefreshToken = result.RefreshToken }
            }, true);
            NLogHelper.LogInfo(LogModuleType.Login, "signed in on " + host);
            return true;
        }

        public async Task<bool> LoginByPasswordAsync(ServerNode node, string userName, string password, string? code)
        {
            var body = new CloudLoginRequest { UserName = userName, Password = password, Code = code };
            // The response body is taken as the token string. An empty one ends with false without
            // touching the stored user. Otherwise the node's host is passed as the key, so the
            // token is redeemed on that same node.
            var token = await CloudApi.SendAsync<string>(HttpMethod.Post, node.NodeHost, CloudApi.LoginByPasswordPath, body, null);
            return !string.IsNullOrEmpty(token) && await LoginByKeyAndTokenAsync(node.NodeHost, token);
        }

        public void GotoBrowserLoginPage(ServerNode serverNode)
        {
            // Kept in the static field so a keyless token sign-in in this process lands on this
            // node.
            _chosenNodeHost = serverNode.NodeHost;
            // The token comes back to a new start (--token), which signs in on the stored user's node.
            var saved = CloudConfigSp.GetInstance().GetUserInfo();
            saved.NodeHost = serverNode.NodeHost;
            CloudConfigSp.GetInstance().SaveUserInfo(saved);
            try
            {
                // The URL is PlatformHost with any trailing slash removed, followed by
                // BrowserLoginPath. UseShellExecute hands it to the system's default handler. A
                // failure is only logged, and the node choice stays saved.
                Process.Start(new ProcessStartInfo(serverNode.PlatformHost.TrimEnd('/') + CloudApi.BrowserLoginPath) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.Login, "open the sign-in page failed", e);
            }
        }

        public async Task<bool> RefreshTokenIfNeededAsync(bool skipUserInfo)
        {
            // Only a signed-in user can be renewed; otherwise false is returned and nothing is
            // sent.
            var user = GetCurrentUser();
            if (user == null)
            {
                return false;
            }

            // The null-forgiving operators rely on a signed-in user carrying a token and a node.
            var body = new CloudLoginRequest { RefreshToken = user.UserToken!.RefreshToken };
            var result = await CloudApi.SendAsync<CloudLoginResponse>(HttpMethod.Post, user.NodeHost!, CloudApi.RefreshTokenPath, body, null);
            if (string.IsNullOrEmpty(result?.AccessToken))
            {
                return false;
            }

            // The node and name are kept and both tokens are replaced, so a response without a
            // refresh token leaves none stored.
            SetUser(new CloudUserInfo
            {
                NodeHost = user.NodeHost,
                UserName = user.UserName,
                UserToken = new CloudUserToken { AccessToken = result.AccessToken, RefreshToken = result.RefreshToken }
            }, true);
            if (!skipUserInfo)
            {
                // silent only hides the warning if the user info fails to load. The renewed token
                // is already stored, and true is still returned.
                await RefreshUserInfoAsync(silent: true);
            }

            return true;
        }

        public async Task RefreshUserInfoAsync(bool silent)
        {
            var user = GetCurrentUser();
            // The request is sent even when no user is signed in; its result is then discarded.
            var result = await CloudApi.SendAsUserAsync<CloudLoginResponse>(HttpMethod.Get, CloudApi.UserInfoPath);
            if (user == null || result == null)
            {
                if (!silent)
                {
                    NLogHelper.LogWarn(LogModuleType.Login, "user info not refreshed");
                }

                return;
            }

            // Only the name is taken from the response; node and tokens stay as they were.
            SetUser(new CloudUserInfo { NodeHost = user.NodeHost, UserName = result.Name, UserToken = user.UserToken }, true);
        }

        /// <summary>
        /// Stores the user, then publishes it (setting CloudUserInfo raises CloudUserInfoChanged).
        /// </summary>
        private static void SetUser(CloudUserInfo user, bool logined)
        {
            // The user is saved before it is published, so CloudUserInfoChanged handlers that read
            // the store see the new user. The flag is set before CloudUserInfo, so handlers
            // calling IsLoggedIn get the new state.
            CloudConfigSp.GetInstance().SaveUserInfo(user);
            CommonAppConfig.IsCloudUserLogined = logined;
            CommonAppConfig.CloudUserInfo = user;
        }
    }
}
