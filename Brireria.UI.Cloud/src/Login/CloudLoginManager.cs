/*
 * Shared entry point for cloud sign-in, points queries and the AI watermark settings, built once
 * as Instance with its own login and points services. Every login path calls the login service
 * and, on success, awaits RefreshWatermarkConfigAsync before it raises OnLoginCompleted, so
 * subscribers already see the new watermark values in CommonAppConfig. The watermark refresh
 * writes the fetched config into a cache and into CommonAppConfig, falls back to enabled at
 * position 0, and then raises OnWatermarkConfigChanged. Logout, and a failed token renewal at
 * startup, raise OnLogout after the service has signed out.
 */
using System;
using System.Threading.Tasks;
using Config;
using Config.Models;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;
using Brireria.Base.Log;
using Brireria.UI.Cloud.Login.Views;
using Brireria.UI.Common.View;

namespace Brireria.UI.Cloud.Login
{
    /// <summary>
    /// 云端登录管理器（单例）
    /// </summary>
    public class CloudLoginManager
    {
        // 登录服务
        private readonly ILoginService _loginService;
        /// <summary>
        /// Serves the points balance and detail, and also reads and writes the watermark settings
        /// on the cloud.
        /// </summary>
        private readonly IPointsService _pointsService;

        // 水印配置缓存（登录后拉取）
        private WatermarkResponse? _cachedWatermarkConfig;

        /// <summary>
        /// 登录完成后触发，引擎可以订阅此事件获取登录成功通知
        /// </summary>
        public event Action<CloudUserInfo>? OnLoginCompleted;

        /// <summary>
        /// 退出登录时触发，引擎可以订阅此事件获取退出通知
        /// </summary>
        public event Action? OnLogout;

        /// <summary>
        /// 水印配置缓存刷新后触发，订阅方可用于立即刷新水印显示
        /// </summary>
        public event Action? OnWatermarkConfigChanged;

        /// <summary>
        /// 单例实例（所有组件共享）
        /// </summary>
        public static CloudLoginManager Instance { get; private set; } = new CloudLoginManager();

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private CloudLoginManager()
        {
            // Concrete services are built here, and the constructor runs once, from the static
            // initializer of Instance.
            _loginService = new CloudLoginService();
            _pointsService = new PointsService();
        }

        /// <summary>
        /// 查询点数余额。timezone 形如 "GMT+04:00"（统计时区），留空走 Service 默认 +08:00。
        /// </summary>
        public Task<int?> GetPointsBalanceAsync(string? timezone = null)
        {
            return _pointsService.GetBalanceAsync(timezone);
        }

        /// <summary>
        /// 查询点数明细工具方法（Top=20）。返回聚合后的列表及分页 total。
        /// </summary>
        public Task<(int total, System.Collections.Generic.List<CreditDetailItem> items)?> GetPointsDetailAsync(int top = 20, int skip = 0)
        {
            return _pointsService.GetDetailAsync(top, skip);
        }

        /// <summary>
        /// 当前缓存的水印配置（未登录或拉取失败时为 null）
        /// </summary>
        public WatermarkResponse? CachedWatermarkConfig
        {
            get { return _cachedWatermarkConfig; }
        }

        /// <summary>
        /// 从云端拉取水印配置并写入缓存（登录成功后调用）
        /// </summary>
        public async Task RefreshWatermarkConfigAsync()
        {
            NLogHelper.LogDebug(LogModuleType.Live, "【AI水印】开始从云端拉取水印配置");
            // The cache is overwritten with whatever comes back, so a failed fetch after an
            // earlier success leaves CachedWatermarkConfig null while CommonAppConfig gets the
            // fallback below.
            _cachedWatermarkConfig = await _pointsService.GetWatermarkEnabledAsync();
            if (_cachedWatermarkConfig == null)
            {
                // 云端未返回（接口失败/无数据）→ 默认开启、右下角
                CommonAppConfig.AiWatermarkEnabled = true;
                CommonAppConfig.AiWatermarkPosition = 0;
            }
            else
            {
                CommonAppConfig.AiWatermarkEnabled = _cachedWatermarkConfig.IsWatermarkEnabled;
                int pos = _cachedWatermarkConfig.WatermarkPosition;
                // Positions outside 0 to 3 fall back to 0: a value of 5 or -1 becomes 0, while 2
                // is kept.
                CommonAppConfig.AiWatermarkPosition = (pos >= 0 && pos <= 3) ? pos : 0;
            }
            NLogHelper.LogDebug(LogModuleType.Live, $"【AI水印】水印配置已刷新 enabled={CommonAppConfig.AiWatermarkEnabled} position={CommonAppConfig.AiWatermarkPosition}");
            // Raised in both branches after CommonAppConfig is updated, so handlers can read the
            // new values from it directly.
            OnWatermarkConfigChanged?.Invoke();
        }

        /// <summary>
        /// 修改并持久化水印设置（位置 / 开关）
        /// </summary>
        /// <param name="enable">水印开关（true 开启 / false 关闭）</param>
        /// <param name="watermarkPosition">水印位置（0 右下角 / 1 左下角 / 2 右上角 / 3 左上角）</param>
        public Task<bool> SetWatermarkEnabledAsync(bool enable, int watermarkPosition)
        {
            // An out-of-range position is refused before any cloud call, with an already completed
            // false task; the refresh above clamps such values instead, but this method does not.
            if (watermarkPosition < 0 || watermarkPosition > 3)
            {
                NLogHelper.LogDebug(LogModuleType.Live, $"【AI水印】水印位置参数无效 position={watermarkPosition}");
                return Task.FromResult(false);
            }
            NLogHelper.LogDebug(LogModuleType.Live, $"【AI水印】保存水印配置到云端 enable={enable} position={watermarkPosition}");
            return _pointsService.SetWatermarkEnabledAsync(enable, watermarkPosition);
        }

        /// <summary>
        /// 检查登录状态
        /// </summary>
        public bool IsLoggedIn()
        {
            return _loginService.IsLoggedIn();
        }

        /// <summary>
        /// 获取当前用户信息
        /// </summary>
        public CloudUserInfo? GetCurrentUser()
        {
            return _loginService.GetCurrentUser();
        }

        /// <summary>
        /// Holds the node selection dialog last opened by ShowLoginWindowAsync; each call replaces
        /// it with a new view.
        /// </summary>
        private CloudNodeSelectPopView? _selectNodePopView;

        /// <summary>
        /// 显示登录窗口
        /// </summary>
        public async Task<bool> ShowLoginWindowAsync()
        {
            // When a user is already signed in, OnLoginCompleted is raised again for that user and
            // no dialog opens; a signed-in state with no user object falls through to the dialog.
            try
            {
                // UI 线程下直接检查
                if (IsLoggedIn())
                {
                    var user = GetCurrentUser();
                    if (user != null)
                    {
                        OnLoginCompleted?.Invoke(user);
                        return true;
                    }
                }

                _selectNodePopView = new CloudNodeSelectPopView();
                // ShowDialog blocks until the dialog closes, and true is returned whatever
                // happened inside it.
                _selectNodePopView.ShowDialog();
                return true;

            }
            catch (Exception ex)
            {
                // Any exception while checking state or showing the dialog is logged under the
                // Cloud module and reported as false.
                NLogHelper.LogError(LogModuleType.Cloud, "显示登录窗口失败", ex);
                return false;
            }
        }
      
        /// <summary>
        /// 退出登录
        /// </summary>
        public async Task Logout()
        {
            // OnLogout is raised only after the service finishes; an exception from LogoutAsync is
            // not caught, so it reaches the caller and the event is skipped.
            await _loginService.LogoutAsync();
            OnLogout?.Invoke();
        }

        /// <summary>
        /// 通过 Token 登录
        /// </summary>
        /// <param name="token">JWT Token</param>
        public async Task<bool> LoginByTokenAsync(string token)
        {
            // Token-only sign-in is the key-and-token path with a null key.
            return await LoginByKeyAndTokenAsync(null, token);
        }

        public async Task<bool> LoginByKeyAndTokenAsync(string? key, string token)
        {
            try
            {
                // A null or empty token returns false without reaching the service; a null key is
                // passed through.
                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }

                bool success = await _loginService.LoginByKeyAndTokenAsync(key, token);

                // 登录成功后预拉水印配置（RefreshWatermarkConfigAsync 自带兜底）
                if (success)
                    await RefreshWatermarkConfigAsync();
                // OnLoginCompleted needs both success and a non-null current user; success is
                // still returned when no user is available and the event is skipped.
                if (success && GetCurrentUser() is { } user) OnLoginCompleted?.Invoke(user);

                return success;
            }
            catch (Exception ex)
            {
                // Exceptions from the service, from the watermark refresh or from an
                // OnLoginCompleted handler all end here and yield false.
                NLogHelper.LogError(LogModuleType.Cloud, "Token 登录失败: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Signs in with the form (user name, password, code) on the node; like the token sign-in it
        /// pulls the watermark config and tells OnLoginCompleted.
        /// </summary>
        public async Task<bool> LoginByPasswordAsync(ServerNode serverNode, string userName, string password, string? code)
        {
            try
            {
                // Same order as the token path: service login, then the awaited watermark refresh,
                // then OnLoginCompleted when a current user exists.
                bool success = await _loginService.LoginByPasswordAsync(serverNode, userName, password, code);
                if (success)
                    await RefreshWatermarkConfigAsync();
                if (success && GetCurrentUser() is { } user) OnLoginCompleted?.Invoke(user);

                return success;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Cloud, "password login failed: " + ex.Message, ex);
                return false;
            }
        }
        public void GotoLoginBrowser(ServerNode? serverNode)
        {
            // A null node or a blank PlatformHost shows a localized failure message and returns
            // without opening the browser.
            if (string.IsNullOrWhiteSpace(serverNode?.PlatformHost))
            {
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Cloud_select_server_node_please"), Common.Enum.ResultType.Fail, 3);
                return;
            }
            _loginService.GotoBrowserLoginPage(serverNode);
        }

        /// <summary>
        /// 启动后续期 Token + 拉取最新用户信息
        /// 已登录才执行；顺序：先续 Token 取最新值 → 再拉用户信息。
        /// 失败兜底：续期失败 → Logout（避免页面打开后用坏 Token 访问业务接口得 401）。
        /// 调用方应 fire-and-forget，不阻塞页面打开。
        /// </summary>
        public async Task RefreshTokenAndUserInfoIfNeededAsync()
        {
            // Sign-in is judged here by the CommonAppConfig flag, not by the login service's
            // IsLoggedIn.
            if (!CommonAppConfig.IsCloudUserLogined)
            {
                NLogHelper.LogInfo(LogModuleType.Cloud, "RefreshTokenAndUserInfoIfNeededAsync not logined");
                return;
            }

            // 1. 续期 Token（用 skipUserInfo=true 不重复拉一次用户信息，下一步单独拉）
            if (!await _loginService.RefreshTokenIfNeededAsync(skipUserInfo: true))
            {
                // Logout raises OnLogout, and the user info step below is skipped.
                await Logout();
                return;
            }

            // 2. 单独拉一次最新用户信息
            await _loginService.RefreshUserInfoAsync(silent: false);
        }
    }
}
