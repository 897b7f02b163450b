namespace Brireria.Core.TaskCenter
{
    /// <summary>
    /// Runs one type of task. It reports progress through onUpdate and must report Completed or
    /// Failed exactly once, also when cancelled, since that releases the manager's slot.
    /// </summary>
    public interface ITaskExecutor
    {
        Task ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus, int, string)> onUpdate);
    }
}
