using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// Whether the user still has an AI task waiting in the queue.
    /// </summary>
    public class WaitStatusResponse
    {
        [JsonProperty("hasQueuedTask")]
        public bool HasQueuedTask { get; set; }
    }
}
