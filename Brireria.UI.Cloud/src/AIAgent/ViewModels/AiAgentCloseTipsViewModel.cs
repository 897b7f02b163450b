/*
 * View model for the prompt shown when the AI agent is closing: on load it asks the cloud service
 * whether the user has a queued generation task. A queued task sets the status to WaitAgent;
 * otherwise the status becomes None and the close callback given to the constructor runs
 * immediately. CancelWaitAgicTask asks a new service instance to cancel the queued task.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Uitls.Models;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;

namespace Brireria.UI.Cloud.AIAgent.ViewModels;

/// <summary>
/// AI退出后台提示弹框
/// </summary>
public class AiAgentCloseTipsViewModel : LifecycleViewModelBase
{
    /// <summary>
    /// Status values are exposed as strings for binding; Query is the initial state while the cloud
    /// query runs.
    /// </summary>
    private static readonly string UserWaitAgentTaskStatusQuery = "Query";
    private static readonly string UserWaitAgentTaskStatusNone = "None";
    private static readonly string UserWaitAgentTaskStatusWaitAgent = "WaitAgent";

    private string _currentUserWaitAgentTaskStatus = UserWaitAgentTaskStatusQuery;

    public string CurrentUserWaitAgentTaskStatus
    {
        get => _currentUserWaitAgentTaskStatus;
        set => SetProperty(ref _currentUserWaitAgentTaskStatus, value);
    }

    private Action _onCloseAction = null!;

    public AiAgentCloseTipsViewModel(Action onCloseAction)
    {
        _onCloseAction = onCloseAction;
    }

    public override async void OnLoaded()
    {
        base.OnLoaded();
        CurrentUserWaitAgentTaskStatus = UserWaitAgentTaskStatusQuery;
        
        // Not awaited, so OnLoaded returns before the status query completes.
        _ = QueryWaitAigcStatus();
    }
    private async Task QueryWaitAigcStatus()
    {
        CloudAiAgentService cloudAiAgentService = new CloudAiAgentService();
        WaitStatusResponse? aigcWaitStatus = await cloudAiAgentService.QueryAigcWaitStatus();
        // A null response counts as no queued task and closes the prompt.
        if (aigcWaitStatus?.HasQueuedTask == true)
        {
            CurrentUserWaitAgentTaskStatus = UserWaitAgentTaskStatusWaitAgent;
        }
        else
        {
            CurrentUserWaitAgentTaskStatus = UserWaitAgentTaskStatusNone;
            _onCloseAction?.Invoke();
        }
    }

    public async Task CancelWaitAgicTask()
    {
        var client = new CloudAiAgentService();
        await client.CancelWaitAgicTask();
    }
}
