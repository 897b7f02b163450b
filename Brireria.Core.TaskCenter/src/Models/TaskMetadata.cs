namespace Brireria.Core.TaskCenter
{
    /// <summary>
    /// A task as the manager tracks it: whether it runs, and the cancellation its executor observes.
    /// </summary>
    public class TaskMetadata : CustomTask
    {
        private CancellationTokenSource? _cts = new CancellationTokenSource();

        public TaskMetadata(CustomTask task) : base(task)
        {
        }

        public bool IsExecuting { get; set; }

        /// <summary>
        /// Cancelled by CtsCancel; already cancelled once the source is disposed.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                try
                {
                    return _cts?.Token ?? new CancellationToken(true);
                }
                catch (ObjectDisposedException)
                {
                    return new CancellationToken(true);
                }
            }
        }

        /// <summary>
        /// Safe to call more than once and after CtsDispose.
        /// </summary>
        public void CtsCancel()
        {
            try
            {
                _cts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Safe to call more than once.
        /// </summary>
        public void CtsDispose()
        {
            Interlocked.Exchange(ref _cts, null)?.Dispose();
        }
    }
}
