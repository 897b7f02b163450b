using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Services
{
    /// <summary>
    /// Points, watermark and node calls of the signed-in user.
    /// </summary>
    public interface IPointsService
    {
        /// <summary>
        /// The points balance; timezone like "GMT+04:00", empty means "GMT+08:00". Null on failure.
        /// </summary>
        Task<int?> GetBalanceAsync(string? timezone = null);

        /// <summary>
        /// One page of the ledger (top lines after skip) and the count of all lines; null on failure.
        /// </summary>
        Task<(int total, List<CreditDetailItem> items)?> GetDetailAsync(int top, int skip);

        /// <summary>
        /// The node the user is signed in on, from the node's list; null when unknown.
        /// </summary>
        Task<ServerNode?> GetCurrentServerNodeAsync();

        Task<WatermarkResponse?> GetWatermarkEnabledAsync();

        /// <summary>
        /// Saves the setting; watermarkPosition 0 bottom-right, 1 bottom-left, 2 top-right, 3 top-left.
        /// </summary>
        Task<bool> SetWatermarkEnabledAsync(bool enable, int watermarkPosition);
    }
}
