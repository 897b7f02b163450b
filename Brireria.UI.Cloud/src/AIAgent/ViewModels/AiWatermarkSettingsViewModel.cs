/*
 * View model for the watermark settings dialog. On load it refreshes the watermark configuration
 * from the cloud login manager and copies the cached values into bindable properties. When no
 * cache exists, it falls back to the local default position. Save records a tracking event and
 * sends the settings. On success it refreshes the cache and closes the window with DialogResult
 * true; on failure it reports an error and keeps the window open. Both commands expect the window
 * itself as their parameter.
 */
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.UI.Cloud.Login;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using ResourceDictionaryManager = Brireria.Base.Utils.Helper.ResourceDictionaryManager;

namespace Brireria.UI.Cloud.AIAgent.ViewModels;

/// <summary>
/// AI水印设置页面ViewModel
/// </summary>
public class AiWatermarkSettingsViewModel : LifecycleViewModelBase
{
    /// <summary>
    /// Inverse of the server's watermark-enabled flag: true means the watermark is removed.
    /// </summary>
    private bool _isRemoveWatermarkEnabled;
    private int _watermarkPosition;

    /// <summary>
    /// 是否开启去除水印
    /// </summary>
    public bool IsRemoveWatermarkEnabled
    {
        get => _isRemoveWatermarkEnabled;
        set => SetProperty(ref _isRemoveWatermarkEnabled, value);
    }

    /// <summary>
    /// 当前水印位置
    /// </summary>
    public int WatermarkPosition
    {
        get => _watermarkPosition;
        set => SetProperty(ref _watermarkPosition, value);
    }

    /// <summary>
    /// 关闭命令
    /// </summary>
    public ICommand CloseCommand { get; }

    /// <summary>
    /// 保存命令
    /// </summary>
    public ICommand SaveCommand { get; }

    public AiWatermarkSettingsViewModel()
    {
        CloseCommand = new DelegateCommand<object>(OnClose, _ => true);
        SaveCommand = new DelegateCommand<object>(OnSave, _ => true);
    }

    public override async void OnLoaded()
    {
        base.OnLoaded();
        NLogHelper.LogDebug(LogModuleType.CloudMattingAgent, "【AI水印】水印设置窗口加载，开始拉取云端配置");
        // The refresh is awaited before CachedWatermarkConfig is read, so the dialog shows the
        // latest values.
        await CloudLoginManager.Instance.RefreshWatermarkConfigAsync();
        var cached = CloudLoginManager.Instance.CachedWatermarkConfig;
        if (cached != null)
        {
            IsRemoveWatermarkEnabled = !cached.IsWatermarkEnabled;
            WatermarkPosition = cached.WatermarkPosition;
        }
        else
        {
            // With no cache, which the log treats as not logged in, the watermark stays on and the
            // position comes from the app config.
            IsRemoveWatermarkEnabled = false;
            WatermarkPosition = Config.CommonAppConfig.AiWatermarkPosition;
        }
        NLogHelper.LogDebug(LogModuleType.CloudMattingAgent, $"【AI水印】水印设置窗口已加载 removeEnabled={IsRemoveWatermarkEnabled} position={WatermarkPosition} notLoggedIn={cached == null}");
    }

    private void OnClose(object parameter)
    {
        // Any other parameter type makes Close do nothing.
        if (parameter is AiWatermarkSettingsWindow window)
        {
            window.DialogResult = false;
            window.Close();
        }
    }

    private async void OnSave(object parameter)
    {
        if (parameter is not AiWatermarkSettingsWindow window)
            return;

        NLogHelper.LogDebug(LogModuleType.CloudMattingAgent, $"【AI水印】保存水印设置 enable={!IsRemoveWatermarkEnabled} position={WatermarkPosition}");
        // The tracked label follows the removal toggle, not the watermark itself: removal on
        // records the "on" label.
        string watermarkToggleValue = IsRemoveWatermarkEnabled ? "开启" : "关闭";
        TrackingPointManager.Instance.TrackAiCreationAsync(
            "水印设置",
            () => AiCreationTrackingHelper.CreateProperties(null, watermarkToggleValue));
        // Flips the toggle back to the server's meaning, so removal on sends enabled as false.
        bool success = await CloudLoginManager.Instance.SetWatermarkEnabledAsync(
            !IsRemoveWatermarkEnabled, WatermarkPosition);

        if (success)
        {
            NLogHelper.LogDebug(LogModuleType.CloudMattingAgent, "【AI水印】水印设置保存成功，刷新全局配置");
            await CloudLoginManager.Instance.RefreshWatermarkConfigAsync();
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_SaveSuccess"), ResultType.Success);
            window.DialogResult = true;
            window.Close();
        }
        else
        {
            NLogHelper.LogDebug(LogModuleType.CloudMattingAgent, "【AI水印】水印设置保存失败");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_SaveFailed"), ResultType.Error);
        }
    }
}
