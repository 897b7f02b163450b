using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.Log;
using Brireria.Core.TaskCenter;
using Brireria.Core.TaskCenter.Models.Entity;

namespace Base.DB
{
    /// <summary>
    /// 任务中心数据库操作: the TaskCenter table. A failing call is logged and answers false or
    /// null, so the manager's callers never see a database exception.
    /// </summary>
    public class TaskCenterDB : DataAccessBase<TaskCenterEntity>
    {
        public bool AddTask(CustomTask task)
        {
            return Try(() => Insert(ConvertTaskModel.ToTaskEntity(task)), false);
        }

        public bool DeleteTask(TaskMetadata task)
        {
            return Try(() => Delete(task.TaskId), false);
        }

        /// <summary>
        /// Writes the task's row; a non-empty taskContent replaces the stored content.
        /// </summary>
        public bool ModifyTask(CustomTask task, string taskContent)
        {
            var entity = ConvertTaskModel.ToTaskEntity(task);
            if (!string.IsNullOrEmpty(taskContent))
            {
                entity.TaskContent = taskContent;
            }
            return Try(() => Update(entity), false);
        }

        public CustomTask? QueryTaskByGuid(string taskId)
        {
            var entity = Try(() => QueryByUuid(taskId), null);
            return entity == null ? null : ConvertTaskModel.ToTaskModel(entity);
        }

        /// <summary>
        /// The tasks whose rows match, oldest first.
        /// </summary>
        public IEnumerable<TaskMetadata>? QueryTaskMetas(Func<TaskCenterEntity, bool> predicate)
        {
            return Try(() => QueryAll().Where(predicate).OrderBy(e => e.TaskTime)
                .Select(e => new TaskMetadata(ConvertTaskModel.ToTaskModel(e))).ToList(), null);
        }

        /// <summary>
        /// Marks Pending and Running rows Failed; hasFailedTaskChange tells whether any row changed.
        /// </summary>
        public bool UpdateNonCompletedTasksToFailed(ref bool hasFailedTaskChange)
        {
            int changed = Try(() => ExecuteWriteSql(
                "UPDATE TaskCenter SET TaskStatus = @Failed WHERE TaskStatus IN (@Pending, @Running);",
                new { Failed = (int)CustomTaskStatus.Failed, Pending = (int)CustomTaskStatus.Pending, Running = (int)CustomTaskStatus.Running }), -1);
            hasFailedTaskChange = changed > 0;
            return changed >= 0;
        }

        private static T Try<T>(Func<T> action, T failedValue)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("TaskCenterDB failed", ex);
                return failedValue;
            }
        }
    }
}
