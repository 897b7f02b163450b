using Brireria.BLL.Cloud.Login.Models;
using Config.Models;

namespace Brireria.BLL.Cloud.Login.Services
{
    /// <summary>
    /// Cloud sign-in; keeps CommonAppConfig's signed-in user current and stores it with CloudConfigSp.
    /// </summary>
    public interface ILoginService
    {
        bool IsLoggedIn();

        /// <summary>
        /// The signed-in user, null when nobody is signed in.
        /// </summary>
        CloudUserInfo? GetCurrentUser();

        Task LogoutAsync();

        /// <summary>
        /// Signs in with a token the sign-in page hands back. key: host of the node that issued it;
        /// null signs in on the node chosen last (else the stored user's node).
        /// </summary>
        Task<bool> LoginByKeyAndTokenAsync(string? key, string token);

        /// <summary>
        /// Signs in with user name, password and code on the node; ends in LoginByKeyAndTokenAsync.
        /// </summary>
        Task<bool> LoginByPasswordAsync(ServerNode node, string userName, string password, string? code);

        /// <summary>
        /// Opens the node's sign-in page in the system browser.
        /// </summary>
        void GotoBrowserLoginPage(ServerNode serverNode);

        /// <summary>
        /// Renews the token; false when nobody is signed in or the node refuses.
        /// </summary>
        Task<bool> RefreshTokenIfNeededAsync(bool skipUserInfo);

        /// <summary>
        /// Pulls the user's newest info from the node.
        /// </summary>
        Task RefreshUserInfoAsync(bool silent);
    }
}
