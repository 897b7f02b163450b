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

        public CloudUserToken? UserToken { get; set; }
    }

    public class CloudUserToken
    {
        public string? AccessToken { get; set; }

        public string? RefreshToken { get; set; }
    }
}
