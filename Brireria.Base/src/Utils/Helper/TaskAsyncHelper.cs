using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper
{
    public static partial class TaskAsyncHelper
    {
        /// <summary>
        /// Runs the work on the thread pool and returns at once; an exception is logged.
        /// </summary>
        public static Task RunAsync(Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("RunAsync failed", ex);
                }
            });
        }
    }
}
