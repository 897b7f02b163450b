/*
 * Reads the signed-in user's points balance and history and the server node that matches the
 * user's node, and reads or sets the watermark setting. Each is one request made as the current
 * user through CloudApi. Results pass through unchanged, except that the detail page is split into
 * its total and items and the node list is narrowed to one.
 */
using Brireria.BLL.Cloud.Login.Models;
using Config;

namespace Brireria.BLL.Cloud.Login.Services
{
    public class PointsService : IPointsService
    {
        private const string DefaultTimezone = "GMT+08:00";

        public Task<int?> GetBalanceAsync(string? timezone = null)
        {
            // A null or empty zone falls back to GMT+08:00. The value is escaped because a bare
            // '+' would be read as a space in the query.
            var zone = string.IsNullOrEmpty(timezone) ? DefaultTimezone : timezone;
            return CloudApi.SendAsUserAsync<int?>(HttpMethod.Get, CloudApi.PointsBalancePath + "?timezone=" + Uri.EscapeDataString(zone));
        }

        public async Task<(int total, List<CreditDetailItem> items)?> GetDetailAsync(int top, int skip)
        {
            // top and skip page the history; e.g. top=20, skip=40 asks for the third page of 20.
            var page = await CloudApi.SendAsUserAsync<CreditDetailPage>(HttpMethod.Get, $"{CloudApi.PointsDetailPath}?top={top}&skip={skip}");
            return page == null ? null : (page.Total, page.Items);
        }

        public async Task<ServerNode?> GetCurrentServerNodeAsync()
        {
            var nodes = await CloudApi.SendAsUserAsync<List<ServerNode>>(HttpMethod.Get, CloudApi.ServerNodesPath);
            // Matches by exact host string. The result is null when no node matches, the list is
            // null, or no user is stored.
            return nodes?.FirstOrDefault(n => n.NodeHost == CommonAppConfig.CloudUserInfo?.NodeHost);
        }

        public Task<WatermarkResponse?> GetWatermarkEnabledAsync()
        {
            return CloudApi.SendAsUserAsync<WatermarkResponse>(HttpMethod.Get, CloudApi.WatermarkPath);
        }

        public async Task<bool> SetWatermarkEnabledAsync(bool enable, int watermarkPosition)
        {
            var body = new WatermarkResponse { IsWatermarkEnabled = enable, WatermarkPosition = watermarkPosition };
            return await CloudApi.SendAsUserAsync<bool>(HttpMethod.Post, CloudApi.WatermarkPath, body);
        }
    }
}
