namespace Brireria.Core.TaskCenter
{
    /// <summary>
    /// 任务类型
    /// </summary>
    public enum TaskType
    {
        PublishSchedule,
        Download
    }

    /// <summary>
    /// 任务状态; Completed and Failed are the final states.
    /// </summary>
    public enum CustomTaskStatus
    {
        Pending,
        Running,
        Completed,
        Failed
    }

    /// <summary>
    /// 任务中心提示类型, stored by name.
    /// </summary>
    public enum TaskCenterTipType
    {
        UnRead_Failed
    }
}
