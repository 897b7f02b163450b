using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Services
{
    /// <summary>
    /// The signed-in user's AI task queue.
    /// </summary>
    public class CloudAiAgentService
    {
        /// <summary>
        /// Null when the node cannot be asked.
        /// </summary>
        public Task<WaitStatusResponse?> QueryAigcWaitStatus()
        {
            return CloudApi.SendAsUserAsync<WaitStatusResponse>(HttpMethod.Get, CloudApi.AigcWaitStatusPath);
        }

        /// <summary>
        /// Cancels the user's waiting AI tasks.
        /// </summary>
        public Task CancelWaitAgicTask()
        {
            return CloudApi.SendAsUserAsync<bool>(HttpMethod.Post, CloudApi.AigcWaitCancelPath);
        }
    }
}
