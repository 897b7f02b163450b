/*
 * Runs queued tasks in the background through executors registered per task type, keeps an
 * in-memory task list that mirrors a task database, and reports status and progress to the UI
 * through the message center. AddTask stores a task in the list, the queue and the database; the
 * consumer loop started by the constructor takes each task, waits for one of five global slots and
 * hands it to ExecuteTaskAsync. Executor callbacks go through UpdateTaskStatusProgressToUI, which
 * updates the task on the UI dispatcher, writes the database and recomputes the progress of the
 * task's group. A Completed or Failed report gives the slot back and may send a batch tracking
 * event for publish schedule tasks. Shutdown stops intake, and the consumer loop ends once the
 * queue is drained.
 */
using Base.DB;
using Base.MessageCenter;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.TrackingPoint;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.TaskCenter.Models.Entity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;


namespace Brireria.Core.TaskCenter
{
    /// <summary>
    /// 任务管理类，抽象出公共方法
    /// </summary>
    public abstract class AbstractTaskManager
    {
        /// <summary>
        /// Guards _allTasks, the database object and the shutdown flag; the same lock is taken
        /// again inside RetryTask through RemoveTask and AddTask, which works because C# lock is
        /// re-entrant on one thread.
        /// </summary>
        protected readonly object lockObj = new object();

        // 最大并发任务数量
        protected readonly int _maxConcurrentTasks = 5;
        /// <summary>
        /// Sized to _maxConcurrentTasks in the constructor, so at most five tasks hold a slot
        /// between ProcessTasks and the executor's final report.
        /// </summary>
        protected readonly SemaphoreSlim _semaphore;
        //general任务集合
        protected readonly ObservableCollection<TaskMetadata> _allTasks = new ObservableCollection<TaskMetadata>();

        /// <summary>
        /// Key under which SaveTaskCenterTipConfig stores the tip type name in the shared
        /// preference file.
        /// </summary>
        private const string ConfigKey_TaskCenterTip = "TaskCenter_Tip";
        /// <summary>
        /// Filled by AddTask and drained by ProcessTasks; once CompleteAdding is called the
        /// consumer loop ends after the remaining items.
        /// </summary>
        protected readonly BlockingCollection<TaskMetadata> _taskQueue = new BlockingCollection<TaskMetadata>();
        // 已调用 Shutdown，不再接受新任务
        private bool _isShutdown;

        //每个任务所属设备信号量，可能有些任务没有指定设备，比如下载类任务
        protected readonly ConcurrentDictionary<string, SemaphoreSlim> _deviceSemaphores = new ConcurrentDictionary<string, SemaphoreSlim>();

        // 字典：保存不同任务类型对应的执行器
        protected readonly Dictionary<TaskType, ITaskExecutor> _executors = new Dictionary<TaskType, ITaskExecutor>();

        // 转码信号量（全局控制，确保转码串行执行）
        private readonly SemaphoreSlim _transcodingSemaphore = new SemaphoreSlim(1, 1);

        // 任务数据库操作对象
        protected readonly TaskCenterDB _taskCenterDB = new TaskCenterDB();

        // 上一次发送的进度值缓存，用于判断进度是否变化
        private readonly ConcurrentDictionary<string, int> _taskGroupLastProgress = new ConcurrentDictionary<string, int>();

        // 批量发布排期检测是否已完成的缓存
        private readonly ConcurrentDictionary<string, bool> _batchPublishScheduleTracked = new ConcurrentDictionary<string, bool>();

        // 当任务状态发生变化时，抛出事件通知外部，传递任务名称和新状态
        public event EventHandler<TaskStatusChangedEventArgs> TaskStatusChanged;

        /// <summary>
        /// 等待转码信号量
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        public void WaitForTranscodingAsync(CancellationToken cancellationToken)
        {
            // Blocks the calling thread, not an await, until the single transcoding slot is free;
            // a cancelled token throws OperationCanceledException, and each successful wait needs
            // exactly one ReleaseTranscoding.
            _transcodingSemaphore.Wait(cancellationToken);
        }

        /// <summary>
        /// 释放转码信号量
        /// </summary>
        public void ReleaseTranscoding()
        {
            // Must follow a successful WaitForTranscodingAsync; releasing past the maximum of one
            // throws SemaphoreFullException.
            _transcodingSemaphore.Release();
        }

        /// <summary>
        /// 添加任务执行器
        /// </summary>
        /// <param name="taskType">任务类型</param>
        /// <param name="executor">执行器</param>
        public void AddTaskExecutor(TaskType taskType, ITaskExecutor executor)
        {
            // The first executor registered for a type wins; later registrations for the same type
            // are ignored without notice.
            if (_executors.ContainsKey(taskType))
            {
                return;
            }
            _executors.Add(taskType, executor);
        }

        protected AbstractTaskManager()
        {
            // Created before LoadTasksFromDatabase and ProcessTasks, because the consumer loop
            // waits on it as soon as it starts.
            _semaphore = new SemaphoreSlim(_maxConcurrentTasks);
            // Runs before the consumer loop starts, so stored tasks are already in _allTasks, with
            // unfinished ones already marked Failed in the database.
            LoadTasksFromDatabase();
            //启动队列处理任务
            Task.Run(ProcessTasks);
        }

        /// <summary>
        /// A queued task can be marked Failed (for example by CancelTask) before it is dequeued or
        /// while it waits for a slot. Such a task is dropped, so it never runs or keeps a slot.
        /// </summary>
        protected virtual bool ShouldSkipDequeuedTask(TaskMetadata task)
        {
            // Checked twice in ProcessTasks, once on dequeue and again after the slot wait,
            // because a cancel can land during either wait.
            return task.TaskStatus == CustomTaskStatus.Failed;
        }

        /// <summary>
        /// Single consumer of the queue: it blocks on GetConsumingEnumerable, shows each task as
        /// Pending while it waits for a slot, then as Running, and starts ExecuteTaskAsync without
        /// awaiting it, so the loop moves on to the next task at once.
        /// </summary>
        private async Task ProcessTasks()
        {
            // 此方法就是一个死循环，仅在 _taskQueue.CompleteAdding() 后才会终止
            foreach (var task in _taskQueue.GetConsumingEnumerable())
            {
                // 通用 skip 判断
                if (ShouldSkipDequeuedTask(task))
                {
                    NLogHelper.LogInfo($"Skip dequeued task, taskId={task.TaskId} status={task.TaskStatus}");
                    continue;
                }

                // 针对发布任务，需要控制发布任务的排序执行使用的信号量
                var deviceSemaphore =
                    _deviceSemaphores.GetOrAdd(task.DeviceSn, _ => new SemaphoreSlim(1, 1));


                // 同步优先显示pending状态
                UpdateTaskStatusProgressToUI(task, CustomTaskStatus.Pending, 0);
                // 等待许可（阻塞调用）
                await _semaphore.WaitAsync();
                // A task cancelled while it waited for a slot gives the slot back and is dropped.
                if (ShouldSkipDequeuedTask(task))
                {
                    _semaphore.Release();
                    continue;
                }
                // Reached only while holding a slot; from here the slot belongs to
                // ExecuteTaskAsync and is returned by the executor callback or its catch block.
                UpdateTaskStatusProgressToUI(task, CustomTaskStatus.Running, 0);

                // 异步执行任务
                _ = Task.Run(() => ExecuteTaskAsync(task, deviceSemaphore));
            }
            // 队列已消费完毕，释放资源
            _taskQueue.Dispose();
        }

        /// <summary>
        /// Calls the executor without awaiting it, so this method returns once the executor's
        /// synchronous part returns; the slot is given back only when the callback reports
        /// Completed or Failed, or in the catch below, so an executor that never reports a final
        /// status keeps its slot.
        /// </summary>
        protected virtual async Task ExecuteTaskAsync(TaskMetadata task, SemaphoreSlim deviceSemaphore)
        {
            try
            {
                task.IsExecuting = true;

                //任务执行中通过回调函数返回任务的状态和进度
                if (_executors.TryGetValue(task.TaskType, out var executor))
                {
                    // The callback receives a tuple of status, progress and failure reason;
                    // progress reports only update the UI, while a final status also does the
                    // batch check, the tip message and the slot release.
                    executor.ExecuteAsync(task, updateInfo =>
                    {
                        var (taskStatus, progress, failedReason) = updateInfo;

                        if (taskStatus is CustomTaskStatus.Completed or CustomTaskStatus.Failed)
                        {
                            NLogHelper.LogDebug($"任务{task.TaskId}完成，任务状态{taskStatus}，任务进度{progress}，失败原因{failedReason}");

                            // 先更新任务状态到UI，确保UI状态是最新的
                            UpdateTaskStatusProgressToUI(task, taskStatus, progress, failedReason);

                            // 批量发布排期埋点：检查该批次是否全部完成（更灵活的方式：任一任务完成都检查）
                            if (task.TaskType == TaskType.PublishSchedule && !string.IsNullOrEmpty(task.BatchId))
                            {
                                // Runs on every final report of a publish schedule task with a
                                // batch id; the method itself decides whether the whole batch is
                                // finished.
                                CheckBatchPublishScheduleResult(task.BatchId, task.TaskName);
                            }

                            // Sends true for Completed and false for Failed, so listeners can
                            // choose which tip to show.
                            PublishMessage("TaskCenterTipMessage", taskStatus == CustomTaskStatus.Completed);

                            task.IsExecuting = false;

                            // Returns the global slot taken in ProcessTasks so the consumer loop
                            // can start the next queued task.
                            _semaphore.Release();
                            NLogHelper.LogDebug($"任务{task.TaskId}完成，任务状态{taskStatus}，任务进度{progress} clean end");
                        }
                        else
                        {
                            NLogHelper.LogDebug($"任务{task.TaskId}进行中，任务状态{taskStatus}，任务进度{progress}");
                            UpdateTaskStatusProgressToUI(task, taskStatus, progress, failedReason);
                        }
                    });
                }
                else
                {
                    // Caught just below, so a missing executor turns into a Failed task and a
                    // released slot instead of a fault in the background task.
                    throw new InvalidOperationException($"No executor found for task type {task.TaskType}");
                }
            }
            catch (Exception ex)
            {
                // Covers both a missing executor and an exception thrown synchronously by
                // ExecuteAsync; the task is shown as Failed at progress 0 with no reason text.
                NLogHelper.LogError($"任务 {task.TaskId} 执行失败-捕获异常", ex);
                UpdateTaskStatusProgressToUI(task, CustomTaskStatus.Failed, 0);
                PublishMessage("TaskCenterTipMessage", false);

                task.IsExecuting = false;

                _semaphore.Release();
            }
        }

        /// <summary>
        /// 检查批量发布排期是否全部完成，完成后发送批量埋点
        /// 使用 batchId + taskName 双重唯一性判断
        /// </summary>
        /// <param name="batchId">批次ID</param>
        /// <param name="taskName">任务组名称</param>
        private void CheckBatchPublishScheduleResult(string batchId, string taskName)
        {
            // One tracking event is sent per pair of batch id and task name; the check runs once
            // without the lock as a fast exit and again inside it, so two final reports arriving
            // together cannot both send the batch event.
            string trackingKey = batchId + "_" + taskName;
            if (_batchPublishScheduleTracked.ContainsKey(trackingKey))
            {
                return;
            }

            lock (lockObj)
            {
                if (_batchPublishScheduleTracked.ContainsKey(trackingKey))
                {
                    return;
                }

                // Reads the shared list while holding lockObj, so AddTask and RemoveTask cannot
                // change it during the query.
                var tasksInBatch = _allTasks
                    .Where(t => t.TaskType == TaskType.PublishSchedule && t.BatchId == batchId && t.TaskName == taskName)
                    .ToList();

                // 没有任务，跳过
                if (tasksInBatch.Count == 0)
                {
                    return;
                }

                string terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.PC);
                string failureReason = "";

                // 处理单任务情况
                if (tasksInBatch.Count == 1)
                {
                    // A batch of one sends the single publish schedule event, not the batch event,
                    // and stores no tracking key.
                    var singleTask = tasksInBatch.First();
                    if (singleTask.TaskStatus == CustomTaskStatus.Completed || singleTask.TaskStatus == CustomTaskStatus.Failed)
                    {
                        var isSuccess = singleTask.TaskStatus == CustomTaskStatus.Completed;
                        failureReason = isSuccess ? "" : (singleTask.TaskFailedReason ?? "");
                        TrackingPointManager.Instance.TryTrackSuperProgram(
                            SuperProgramOperationType.PublishSchedule,
                            () => TrackingPointBuilder.BuildPublishScheduleProperties(
                                terminalType,
                                singleTask.DeviceSn,
                                taskName,
                                isSuccess,
                                failureReason,
                                ""));
                        NLogHelper.LogDebug($"单个发布排期埋点，batchId={batchId}, taskName={taskName}, finalResult={isSuccess}");
                    }
                    return;
                }

                // 批量任务：等待全部完成
                bool allCompleted = tasksInBatch.All(t =>
                    t.TaskStatus == CustomTaskStatus.Completed || t.TaskStatus == CustomTaskStatus.Failed);

                if (!allCompleted)
                {
                    return;
                }

                bool allSucceeded = tasksInBatch.All(t => t.TaskStatus == CustomTaskStatus.Completed);
                bool hasAnyFailed = tasksInBatch.Any(t => t.TaskStatus == CustomTaskStatus.Failed);
                // With all tasks already final this is true only when every task is Completed; for
                // example 2 Completed and 1 Failed gives false.
                bool finalResult = allSucceeded && !hasAnyFailed;

                // Empty serial numbers are dropped and duplicates removed, so tasks A, A, B and
                // one with no serial give "A,B".
                var deviceSns = tasksInBatch
                    .Select(t => t.DeviceSn)
                    .Where(sn => !string.IsNullOrEmpty(sn))
                    .Distinct()
                    .ToList();
                string deviceSnList = string.Join(",", deviceSns);

                if (hasAnyFailed)
                {
                    // Only Failed tasks with a non-empty reason count; two failures both saying
                    // "X" give "X", and reasons "X" and "Y" give "X; Y".
                    var failedReasons = tasksInBatch
                        .Where(t => t.TaskStatus == CustomTaskStatus.Failed && !string.IsNullOrEmpty(t.TaskFailedReason))
                        .Select(t => t.TaskFailedReason)
                        .Distinct()
                        .ToList();
                    failureReason = string.Join("; ", failedReasons);
                }

                TrackingPointManager.Instance.TryTrackSuperProgram(
                    SuperProgramOperationType.BatchPublishSchedule,
                    () => TrackingPointBuilder.BuildBatchPublishScheduleProperties(
                        terminalType,
                        deviceSnList,
                        taskName,
                        finalResult,
                        failureReason,
                        ""));

                // Stored after the event is sent, so later final reports for this batch take the
                // early return above.
                _batchPublishScheduleTracked.TryAdd(trackingKey, true);

                NLogHelper.LogDebug($"批量发布排期结果判断完成，batchId={batchId}, taskName={taskName}, finalResult={finalResult}, taskCount={tasksInBatch.Count}");
            }
        }

        /// <summary>
        /// 发送消息到消息中心
        /// </summary>
        /// <param name="argsKey"></param>
        /// <param name="data"></param>
        protected virtual void PublishMessage(string argsKey, object data)
        {
            // Posts through the message center at DataBind dispatcher priority, with this manager
            // as sender; subclasses may override it to change delivery.
            MessageCenter.Instance.Publish(this,
                new MessageEventArgs(argsKey, data), DispatcherPriority.DataBind);
        }


        /// <summary>
        /// 标记任务队列不再添加新任务；消费线程取完队列后释放资源。
        /// 该方法通常在应用程序关闭时调用，以确保任务队列中的任务正确地完成，并释放任何相关的资源。
        /// </summary>
        public void Shutdown()
        {
            // Setting the flag and completing the queue under the same lock as AddTask means no
            // AddTask can slip a task into the queue after CompleteAdding, which would throw.
            lock (lockObj)
            {
                // 标记任务队列不再添加新任务
                _isShutdown = true;
                _taskQueue.CompleteAdding();
            }
        }

        /// <summary>
        /// 添加任务 - 添加任务后，任务内部开始准备执行的相关逻辑
        /// </summary>
        public bool AddTask(CustomTask task)
        {
            lock (lockObj)
            {
                // Shutdown 之后不再接受任务
                if (_isShutdown)
                {
                    return false;
                }
                //将通用任务创建为任务管理内部任务，添加某些需要内部追踪的属性或方法
                task.UpdateStatusProgress(CustomTaskStatus.Pending, 0);
                TaskMetadata taskMetadata = new TaskMetadata(task);
                _allTasks.Add(taskMetadata);
                _taskQueue.Add(taskMetadata);

                // Returns true whether or not the database insert succeeded; the insert result
                // only appears in the download trace log.
                bool added = _taskCenterDB.AddTask(task);
                if (task.TaskType == TaskType.Download)
                {
                    NLogHelper.LogInfo(LogModuleType.DownloadCenter,
                        $"[LogDownloadTrace] AddTask taskId={task.TaskId} deviceSn={task.DeviceSn} taskName={task.TaskName} dbPersisted={added} memoryCount={_allTasks.Count}");
                }
                NLogHelper.LogDebug($"任务 {task.TaskId} 已经添加到队列");
                return true;
            }
        }

        /// <summary>
        /// 移除任务
        /// </summary>
        public bool RemoveTask(TaskMetadata task)
        {
            lock (lockObj)
            {
                // Deletes from the database and the list only; it does not cancel the task or take
                // it out of the queue.
                _taskCenterDB.DeleteTask(task);
                _allTasks.Remove(task);
                return true;
            }
        }

        /// <summary>
        /// 加载任务
        /// 有子类实现
        /// </summary>
        protected virtual void LoadTasksFromDatabase()
        {
            // Clears and refills _allTasks under the lock; any task that was not completed when
            // the app last closed is first turned into Failed in the database, since it cannot be
            // resumed.
            lock (lockObj)
            {
                _allTasks.Clear();
                bool hasFailedTaskChange = false;
                if (!_taskCenterDB.UpdateNonCompletedTasksToFailed(ref hasFailedTaskChange))
                {
                    NLogHelper.LogError("UpdateNonCompletedTasksToFailed Failed");
                }

                if (hasFailedTaskChange)
                {
                    // Remembers unread failures so the task center tip can show them on next view.
                    SaveTaskCenterTipConfig(TaskCenterTipType.UnRead_Failed);
                }

                // Download tasks are left out, so they appear in the list only when added during
                // this session.
                var taskMetas = _taskCenterDB.QueryTaskMetas(r => r.TaskType != TaskType.Download);
                if (taskMetas != null)
                {
                    foreach (var taskModel in taskMetas)
                    {
                        _allTasks.Add(taskModel);
                    }
                }
            }
        }

        /// <summary>
        /// 取消任务
        /// 有子类实现
        /// </summary>
        public virtual void CancelTask(TaskMetadata task)
        {
            // A running task is stopped through its cancellation source, and its executor reports
            // the final status; a queued task is marked Failed with the cancel reason, which makes
            // ProcessTasks drop it.
            lock (lockObj)
            {
                if (task.IsExecuting)
                {
                    task.CtsCancel();
                }
                else
                {
                    UpdateTaskStatusProgressToUI(task, CustomTaskStatus.Failed, task.Progress, ResourceDictionaryManager.GetResource("TaskCenter_Failed_PublishCancel"));
                }
            }
        }

        /// <summary>
        /// 重试任务
        /// </summary>
        public void RetryTask(TaskMetadata task)
        {
            lock (lockObj)
            {
                // Cancels and disposes the old cancellation source before the task is rebuilt from
                // its stored record.
                task.CtsCancel();

                task.CtsDispose();

                CustomTask customTask = _taskCenterDB.QueryTaskByGuid(task.TaskId);
                if (customTask == null)
                {
                    NLogHelper.LogError($"任务 {task.TaskId} 详细信息查询失败");
                    return;
                }

                // The fresh task time makes this task the newest in its group, so
                // GetRecentBatchTasks picks its batch for group progress.
                customTask.TaskTime = DateTime.Now;

                //移除原任务
                RemoveTask(task);

                // 异步显示动画
                MessageCenter.Instance.Publish(this,
                    new MessageEventArgs("TaskCenterRetryMessage", true), DispatcherPriority.DataBind);

                //添加任务至队列
                AddTask(customTask);
                NLogHelper.LogDebug($"任务 {customTask.TaskId} 已经添加到队列");
            }
        }

        protected virtual void SaveTaskCenterTipConfig(TaskCenterTipType tipType)
        {
            // Stores the enum name as text under the task center tip key.
            SharePreference.GetInstance("EvtavoSharePreference.json").SetValue(ConfigKey_TaskCenterTip, tipType.ToString());
        }

        //获取所有任务
        public virtual ObservableCollection<TaskMetadata> GetAllTasks()
        {
            lock (lockObj)
            {
                // Returns the live collection, not a copy; the lock covers only fetching the
                // reference, so callers reading it later see changes made by other threads.
                return _allTasks;
            }
        }

        /// <summary>
        /// 同步更新任务状态和进度到UI
        /// UI必须在UI线程更新，可能有业务处理或报错进度为-1，需要同步更新UI
        /// </summary>
        public void UpdateTaskStatusProgressToUI(TaskMetadata task, CustomTaskStatus taskStatus, int progress, string failedReason = "")
        {
            // The status change and the UI messages are queued on the UI dispatcher, while the
            // database write below runs right away on the calling thread, from a copy that
            // already holds the new status.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                // Runs on the UI dispatcher, so the observable task changes on the UI thread
                // before the status message and the group progress are sent.
                task.UpdateStatusProgress(taskStatus, progress, failedReason);

                // 发送任务状态变化消息到消息中心
                PublishMessage("TaskCenter_TaskStatusChanged", task);

                // Runs after the status update in the same dispatcher call, so the group average
                // sees the new status of this task.
                CalculateAndPublishTaskGroupProgress(task.TaskName);
            }, false, DispatcherPriority.Normal);

            //消费方已经缓存了当前任务，再次更新数据库中的任务状态
            var storedTask = new CustomTask(task);
            storedTask.UpdateStatusProgress(taskStatus, progress, failedReason);
            lock (lockObj)
            {
                _taskCenterDB.ModifyTask(storedTask, "");
            }
        }

        /// <summary>
        /// 计算任务组进度并发送消息
        /// </summary>
        /// <param name="taskName">任务名称</param>
        private void CalculateAndPublishTaskGroupProgress(string taskName)
        {
            if (string.IsNullOrEmpty(taskName))
            {
                return;
            }

            // Copies the matching tasks under the lock and does the math outside it, so the
            // average works on a stable snapshot.
            List<TaskMetadata> allTasksWithSameName;
            lock (lockObj)
            {
                allTasksWithSameName = _allTasks.Where(t => t.TaskName == taskName).ToList();
            }

            if (allTasksWithSameName.Count == 0)
            {
                return;
            }

            var recentBatchTasks = GetRecentBatchTasks(allTasksWithSameName);
            if (recentBatchTasks.Count == 0)
            {
                return;
            }

            // Final tasks count as 100 whatever their stored progress; for Completed, Failed and a
            // Running task at 40 the average is (100 + 100 + 40) / 3 = 80 with 2 finished. The
            // cast truncates, so 100 and 99 give 99.
            int totalProgress = (int)recentBatchTasks.Average(t =>
                t.TaskStatus == CustomTaskStatus.Failed || t.TaskStatus == CustomTaskStatus.Completed
                    ? 100
                    : t.Progress);
            int completedCount = recentBatchTasks.Count(t =>
                t.TaskStatus == CustomTaskStatus.Failed || t.TaskStatus == CustomTaskStatus.Completed);

            // Once the truncated average reaches 100, every task in the batch is reported as
            // finished.
            if (totalProgress >= 100)
            {
                completedCount = recentBatchTasks.Count;
            }

            // The cache starts at -1, so the first total of 0 or more for a name is published;
            // after that a message goes out only when the integer total changes.
            int lastProgress = _taskGroupLastProgress.GetOrAdd(taskName, -1);
            if (Math.Abs(totalProgress - lastProgress) >= 1)
            {
                _taskGroupLastProgress.AddOrUpdate(taskName, totalProgress, (key, oldValue) => totalProgress);
                var progressInfo = new TaskGroupProgressInfo
                {
                    TaskName = taskName,
                    TotalProgress = totalProgress,
                    TaskCount = recentBatchTasks.Count,
                    CompletedCount = completedCount
                };
                TaskAsyncHelper.ToUiDispatcher(() =>
                {
                    PublishMessage("TaskCenter_TaskGroupProgressChanged", progressInfo);
                }, false, DispatcherPriority.Normal);
            }
        }

        //针对任务中心页面获取近期批次逻辑
        /// <summary>
        /// 获取近期批次任务（基于BatchId分组，获取最近一批创建的任务）
        /// </summary>
        /// <param name="allTasks">所有任务列表</param>
        /// <returns>近期批次的任务列表</returns>
        private List<TaskMetadata> GetRecentBatchTasks(List<TaskMetadata> allTasks)
        {
            // Groups tasks by batch id, with null and empty ids in one group, and returns the
            // group holding the latest task time; for batch A at 10:00 and batch B with a task at
            // 10:05, B is returned. On a tie the first group found wins, since OrderByDescending
            // keeps input order.
            if (allTasks.Count == 0)
            {
                return new List<TaskMetadata>();
            }

            var taskGroups = allTasks
                .GroupBy(t => string.IsNullOrEmpty(t.BatchId) ? string.Empty : t.BatchId)
                .ToList();

            if (taskGroups.Count == 0)
            {
                return new List<TaskMetadata>();
            }

            var latestBatch = taskGroups
                .Select(g => new
                {
                    BatchId = g.Key,
                    Tasks = g.ToList(),
                    MaxTaskTime = g.Max(t => t.TaskTime)
                })
                .OrderByDescending(b => b.MaxTaskTime)
                .First();

            return latestBatch.Tasks;
        }

        // 更新任务状态和进度
        public void UpdateTaskStatusProgress(CustomTask task, CustomTaskStatus taskStatus, int progress, string failedReason = "")
        {
            // Unlike UpdateTaskStatusProgressToUI this changes the given object on the calling
            // thread, sends no UI message and recomputes no group progress; only the database
            // write is under the lock.
            task.UpdateStatusProgress(taskStatus, progress, failedReason);

            //消费方已经缓存了当前任务，更新数据库中的任务状态
            lock (lockObj)
            {
                _taskCenterDB.ModifyTask(task, "");
            }
        }
    }

    public class TaskStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Name of the task whose status changed, as given to the constructor; both values are
        /// read-only after construction.
        /// </summary>
        public string TaskName { get; }
        public CustomTaskStatus NewStatus { get; }

        public TaskStatusChangedEventArgs(string taskName, CustomTaskStatus newStatus)
        {
            TaskName = taskName;
            NewStatus = newStatus;
        }
    }

    public class TaskGroupProgressInfo
    {
        /// <summary>
        /// Payload of the group progress message: TotalProgress is the truncated average from 0 to
        /// 100, and CompletedCount counts Completed or Failed tasks out of TaskCount.
        /// </summary>
        public string TaskName { get; set; } = string.Empty;
        public int TotalProgress { get; set; }
        public int TaskCount { get; set; }
        public int CompletedCount { get; set; }
    }

    /// <summary>
    /// 数据转换
    /// </summary>
    public class ConvertTaskModel
    {
        /// <summary>
        /// A null entity yields an empty task instead of null; the stored integer status is cast
        /// straight to the enum without a range check.
        /// </summary>
        public static CustomTask ToTaskModel(TaskCenterEntity model)
        {
            if (model == null)
                return new CustomTask(null);

            return new CustomTask(null)
            {
                TaskId = model.Uuid,
                TaskType = model.TaskType,
                TaskContent = model.TaskContent,
                DeviceSn = model.DeviceSn,
                DeviceName = model.DeviceName,
                TaskName = model.TaskName,
                TaskTime = model.TaskTime,
                TaskStatus = (CustomTaskStatus)model.TaskStatus,
                TaskFailedReason = model.TaskFailedReason,
                Progress = model.TaskProgress,
                BatchId = model.BatchId,
            };
        }

        /// <summary>
        /// The reverse mapping: a null task yields an empty entity, and the enum status is stored
        /// as its integer value.
        /// </summary>
        public static TaskCenterEntity ToTaskEntity(CustomTask model)
        {
            if (model == null)
                return new TaskCenterEntity();

            return new TaskCenterEntity()
            {
                Uuid = model.TaskId,
                TaskType = model.TaskType,
                TaskContent = model.TaskContent,
                DeviceSn = model.DeviceSn,
                DeviceName = model.DeviceName,
                TaskName = model.TaskName,
                TaskTime = model.TaskTime,
                TaskStatus = (int)model.TaskStatus,
                TaskFailedReason = model.TaskFailedReason,
                TaskProgress = model.Progress,
                BatchId = model.BatchId,
            };
        }
    }
}
