/*
 * Holds one task-center task as stored: its kind, JSON content, target device, name, time, status,
 * failure reason, progress and batch; strings start empty rather than null.
 */
namespace Brireria.Core.TaskCenter.Models.Entity
{
    /// <summary>
    /// A row of the TaskCenter table.
    /// </summary>
    public class TaskCenterEntity
    {
        public string Uuid { get; set; } = "";
        public TaskType TaskType { get; set; }
        /// <summary>
        /// The JSON an executor reads, such as DownloadTaskContent for downloads.
        /// </summary>
        public string TaskContent { get; set; } = "";
        public string DeviceSn { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public string TaskName { get; set; } = "";
        public DateTime TaskTime { get; set; }
        public int TaskStatus { get; set; }
        public string TaskFailedReason { get; set; } = "";
        public int TaskProgress { get; set; }
        public string BatchId { get; set; } = "";
    }
}
