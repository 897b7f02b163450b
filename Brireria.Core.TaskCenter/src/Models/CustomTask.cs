using System.ComponentModel;

namespace Brireria.Core.TaskCenter
{
    /// <summary>
    /// 通用任务; status changes are announced for a bound list.
    /// </summary>
    public class CustomTask : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A copy of source, or a new task with a fresh id when source is null.
        /// </summary>
        public CustomTask(CustomTask? source)
        {
            if (source == null)
            {
                return;
            }
            TaskId = source.TaskId;
            TaskType = source.TaskType;
            TaskContent = source.TaskContent;
            DeviceSn = source.DeviceSn;
            DeviceName = source.DeviceName;
            TaskName = source.TaskName;
            TaskTime = source.TaskTime;
            TaskStatus = source.TaskStatus;
            TaskFailedReason = source.TaskFailedReason;
            Progress = source.Progress;
            BatchId = source.BatchId;
        }

        public string TaskId { get; set; } = Guid.NewGuid().ToString();
        public TaskType TaskType { get; set; }
        public string TaskContent { get; set; } = "";
        /// <summary>
        /// Never null: the manager keys its per-device semaphores by it; empty for tasks without a device.
        /// </summary>
        public string DeviceSn { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public string TaskName { get; set; } = "";
        public DateTime TaskTime { get; set; } = DateTime.Now;
        public CustomTaskStatus TaskStatus { get; set; }
        public string TaskFailedReason { get; set; } = "";
        public int Progress { get; set; }
        public string BatchId { get; set; } = "";

        public void UpdateStatusProgress(CustomTaskStatus status, int progress, string failedReason = "")
        {
            TaskStatus = status;
            Progress = progress;
            TaskFailedReason = failedReason ?? "";
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TaskStatus)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TaskFailedReason)));
        }
    }
}
