namespace Config.Models
{
    /// <summary>
    /// The signed-in cloud user, stored as JSON by CloudConfigSp.
    /// </summary>
    public class CloudUserInfo
    {
        /// <summary>
        /// The node the user signed in on.
        /// </summary>
        public string? NodeHost { get; set; }

        public string? UserName { get; set; }

        public CloudUserToken? UserToken { get; set; }

        /// <summary>
        /// False once the token is dropped (signed out or never signed in).
        /// </summary>
        public bool IsUserTokenValid => !string.IsNullOrEmpty(UserToken?.AccessToken);
    }

    public class CloudUserToken
    {
        public string? AccessToken { get; set; }

        public string? RefreshToken { get; set; }
    }
}
