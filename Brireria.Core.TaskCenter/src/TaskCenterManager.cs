using Brireria.Core.TaskCenter.Executors;

namespace Brireria.Core.TaskCenter
{
    /// <summary>
    /// The program's task manager (one instance); runs downloads through DownloadTaskExecutor.
    /// </summary>
    public class TaskCenterManager : AbstractTaskManager
    {
        private static readonly Lazy<TaskCenterManager> _instance = new Lazy<TaskCenterManager>(() => new TaskCenterManager());

        public static TaskCenterManager Instance => _instance.Value;

        private TaskCenterManager()
        {
            AddTaskExecutor(TaskType.Download, new DownloadTaskExecutor());
        }

        /// <summary>
        /// Also skips a queued task that was cancelled, removed or replaced by a retry.
        /// </summary>
        protected override bool ShouldSkipDequeuedTask(TaskMetadata task)
        {
            lock (lockObj)
            {
                return base.ShouldSkipDequeuedTask(task) || task.CancellationToken.IsCancellationRequested || !_allTasks.Contains(task);
            }
        }

        /// <summary>
        /// The token is cancelled in every case, so a task taken from the queue but not yet
        /// executing does not start after the cancel.
        /// </summary>
        public override void CancelTask(TaskMetadata task)
        {
            task.CtsCancel();
            base.CancelTask(task);
        }
    }
}
