/*
 * Decides whether a device found over UDP is accepted. Addresses in the local subnet pass at once;
 * other addresses get either a cached verdict or an HTTPS probe of the device. Probe results, true
 * and false alike, are written to the shared ValidationResultCache, so an address is probed again
 * only after InvalidateCachedValidation or ClearCachedValidation removes its entry.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;

namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// UDP发现设备的HTTP验证服务实现
    /// </summary>
    public class DeviceUdpValidator : IDeviceUdpValidator
    {
        /// <summary>
        /// Port used for the HTTPS probe when ValidateDeviceAsync receives no positive port.
        /// </summary>
        private const int DefaultHttpsPort = 16674;

        private readonly IHttpClient _httpClient;
        private readonly ISubnetValidator _subnetValidator;
        private readonly ValidationResultCache _cache;

        public DeviceUdpValidator(
            IHttpClient httpClient,
            ISubnetValidator subnetValidator,
            ValidationResultCache cache)
        {
            _httpClient = httpClient;
            _subnetValidator = subnetValidator;
            _cache = cache;
        }

        /// <summary>
        /// 获取单IP已缓存的验证结果（仅缓存，不做网络请求）。
        /// </summary>
        public bool TryGetCachedValidation(string ipAddress, out bool isValid)
        {
            // Reads the cache only. Local-subnet addresses are never stored, so they report no
            // entry here.
            return _cache.TryGet(ipAddress, out isValid);
        }

        /// <summary>
        /// 单个IP验证后清除对应缓存。
        /// </summary>
        public void InvalidateCachedValidation(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }

            // Logs only when an entry was actually removed.
            if (_cache.Remove(ipAddress))
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证: 已清除单IP验证缓存 ip={ipAddress}");
            }
        }

        /// <summary>
        /// 清空验证缓存（用于每次全量搜索开始时失效历史缓存）。
        /// </summary>
        public void ClearCachedValidation()
        {
            _cache.Clear();
            NLogHelper.LogInfo(LogModuleType.Device, "UDP验证: 已清空验证缓存");
        }

        public async Task<bool> ValidateDeviceAsync(string ipAddress, int port = 0)
        {
            var validateStartAt = DateTime.UtcNow;
            NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: 开始 snIp={ipAddress}, port={port}");

            var subnetCheckStartAt = DateTime.UtcNow;
            // The subnet check runs before the cache lookup, so a local address passes even if an
            // earlier probe cached false for it.
            var isInLocalSubnet = _subnetValidator.IsIpInLocalSubnet(ipAddress);
            NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: 网段判断完成 ip={ipAddress}, isInLocalSubnet={isInLocalSubnet}, elapsedMs={(DateTime.UtcNow - subnetCheckStartAt).TotalMilliseconds:F1}");

            if (isInLocalSubnet)
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: 本地网段直通 ip={ipAddress}, elapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
                return true;
            }

            var cacheCheckStartAt = DateTime.UtcNow;
            var cacheHit = _cache.TryGet(ipAddress, out var cached);
            NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: 缓存检查完成 ip={ipAddress}, hit={cacheHit}, elapsedMs={(DateTime.UtcNow - cacheCheckStartAt).TotalMilliseconds:F1}");

            // A cached false is returned as it is, so a device that failed once stays rejected
            // until its entry is cleared.
            if (cacheHit)
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: 缓存命中返回 ip={ipAddress}, result={cached}, totalElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
                return cached;
            }

            NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: 准备发起HTTP验证 ip={ipAddress}, preHttpElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");

            if (await ValidateByHttpAsync(ipAddress, port).ConfigureAwait(false))
            {
                // A success is cached, so later calls for this address return true without another
                // request.
                _cache.Set(ipAddress, true);
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: HTTP成功写缓存 ip={ipAddress}, totalElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
                return true;
            }

            // A failure is cached as well, so the next call returns false without waiting on
            // another 2-second probe.
            _cache.Set(ipAddress, false);
            NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: HTTP失败写缓存 ip={ipAddress}, totalElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}, finalResult=False");
            return false;
        }

        /// <summary>
        /// 通过HTTP访问设备验证
        /// </summary>
        private async Task<bool> ValidateByHttpAsync(string ipAddress, int port)
        {
            try
            {
                var httpStartAt = DateTime.UtcNow;
                // Without a port (0 or less) the HTTPS URL targets the device's gateway port.
                var httpsPort = port > 0 ? port : DefaultHttpsPort;
                var url = $"https://{ipAddress}:{httpsPort}";
                NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: HTTP开始 ip={ipAddress}, url={url}");

                // Only response.Code is examined, and the body is ignored; the request gives up
                // after 2 seconds.
                var response = await _httpClient.Get<string>(
                    url,
                    null,
                    null,
                    null,
                    TimeSpan.FromSeconds(2)
                ).ConfigureAwait(false);

                // Any status up to 500 counts as reachable, so 200, 401 or 404 pass while 502 or
                // 503 fail.
                if (response.Code <= 500)
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"UDP验证阶段: HTTP完成 ip={ipAddress}, code={response.Code}, reachable=True, elapsedMs={(DateTime.UtcNow - httpStartAt).TotalMilliseconds:F1}");
                    return true;
                }

                NLogHelper.LogWarn(LogModuleType.Device, $"UDP验证阶段: HTTP完成 ip={ipAddress}, code={response.Code}, reachable=False, elapsedMs={(DateTime.UtcNow - httpStartAt).TotalMilliseconds:F1}");
                return false;
            }
            catch (Exception ex)
            {
                // Any exception thrown by the request is logged as a warning and treated as
                // unreachable. The caller then caches false for this address.
                NLogHelper.LogWarn(LogModuleType.Device, $"UDP验证阶段: HTTP异常 ip={ipAddress}, ex={ex.Message}");
                return false;
            }
        }
    }
}
