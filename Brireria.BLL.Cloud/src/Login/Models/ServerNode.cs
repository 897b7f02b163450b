using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// A cloud node: the host the services call, the platform site (browser sign-in) and the AI page.
    /// </summary>
    public class ServerNode
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// host[:port] of the node's service interface, as CloudUserInfo.NodeHost keeps it.
        /// </summary>
        [JsonProperty("nodeHost")]
        public string NodeHost { get; set; } = string.Empty;

        /// <summary>
        /// Base URL of the platform site.
        /// </summary>
        [JsonProperty("platformHost")]
        public string PlatformHost { get; set; } = string.Empty;

        /// <summary>
        /// URL of the AI page.
        /// </summary>
        [JsonProperty("aiPcHost")]
        public string AiPcHost { get; set; } = string.Empty;
    }
}
