/*
 * Backs the AI agent view: on load it fetches the user's points balance. It also reads the current
 * server node, forwards tracking events posted from web content, opens the watermark settings
 * dialog and shows the upgrade prompt. Service failures are logged and swallowed, leaving the
 * balance unchanged or returning null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;
using Brireria.UI.Cloud.SliderVerification.Models;

namespace Brireria.UI.Cloud.AIAgent.ViewModels;
public class AiAgentViewModel : LifecycleViewModelBase
{
    private string _aiAgentBalance = string.Empty;
    private readonly IPointsService _pointsService = new PointsService();
    private bool _canBack;

    public string AiAgentBalance
    {
        get => _aiAgentBalance; 
        set => SetProperty(ref _aiAgentBalance, value);
    }

    public Window WindowOwner { get; set; }

    public bool CanBack
    {
        get => _canBack;
        set => SetProperty(ref _canBack, value);
    }

    private ICommand _aiSettingCommand;

    /// <summary>
    /// Always executable; opens the watermark settings dialog modally over the main window.
    /// </summary>
    public ICommand AiSettingCommand =>
        _aiSettingCommand ??= new DelegateCommand<object>(OnAiSettingCommandAction, arg => true);

    private void OnAiSettingCommandAction(object obj)
    {
        AiWatermarkSettingsWindow.ShowDialog(Application.Current.MainWindow);
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        // Not awaited; errors are handled inside UpdateUserBalance.
        UpdateUserBalance();
    }
    
    
    public async Task UpdateUserBalance()
    {
        try
        {
            // A null balance is shown as "0"; a balance of 120 becomes "120".
            AiAgentBalance = $"{await _pointsService.GetBalanceAsync()??0}";
        }
        catch (Exception e)
        {
            NLogHelper.LogError(LogModuleType.Login, "Get User Balance error ", e);
        }
    }

    /// <summary>
    /// Returns null when the service throws, so callers must handle a missing node.
    /// </summary>
    public async Task<ServerNode?> GetCurrentNode()
    {
        try
        {
            return await _pointsService.GetCurrentServerNodeAsync();
        }
        catch (Exception e)
        {
            NLogHelper.LogError(LogModuleType.Login, "Get User Balance error ", e);
        }

        return null;
    }
    
    /// <summary>
    /// Expects a JSON body with operation_type_var and value. Empty text, a null body or a blank
    /// operation type is logged as a warning and dropped.
    /// </summary>
    public void OnReportEvent(string? webMessageData,string? programName=null)
    {
        if (string.IsNullOrWhiteSpace(webMessageData))
        {
            NLogHelper.LogWarn(LogModuleType.Login, "Report event fail, json is null");
            return;
        }

        try
        {
            ReportEventBody? eventBody = iJsonConvert.DeserializeObject<ReportEventBody>(webMessageData);
            if (eventBody == null)
            {
                NLogHelper.LogWarn(LogModuleType.Login, "Report event fail, body is null");
                return;
            }

            if (string.IsNullOrWhiteSpace(eventBody.OperationTypeVar))
            {
                NLogHelper.LogWarn(LogModuleType.Login, "Report event fail, operation_type_var is empty");
                return;
            }

            // Properties are supplied through a lambda that combines programName with the event's
            // value, rather than being built here.
            TrackingPointManager.Instance.TrackAiCreationAsync(eventBody.OperationTypeVar, () =>
                AiCreationTrackingHelper.TryCreateProperties(programName, eventBody.Value, true));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Login, "Report event deserialize error", ex);
        }
    }

    /// <summary>
    /// Shows the upgrade prompt modelessly, owned by the given window.
    /// </summary>
    public void OnNeedUpgradeVersion(Window windowOwner)
    {
        AiAgentUpgradeTipsWindow aiAgentUpgradeTipsWindow = new AiAgentUpgradeTipsWindow(windowOwner);
        aiAgentUpgradeTipsWindow.Show();
    }
}
