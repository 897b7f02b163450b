using System.Windows.Threading;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper
{
    public static partial class TaskAsyncHelper
    {
        /// <summary>
        /// Runs func(param) on the thread pool, then queues onCompleted with its result on the UI
        /// dispatcher at the given priority. The callback always runs: with default(TResult) when
        /// func throws or the token was cancelled before func started (func gets the token itself).
        /// </summary>
        public static void RunWithParam<TParam, TResult>(Func<TParam, TResult> func, TParam param, Action<TResult> onCompleted,
            DispatcherPriority dispatcherPriority = DispatcherPriority.Normal, CancellationTokenSource? cancellationTokenSource = null)
        {
            Task.Run(() =>
            {
                TResult result = default!;
                try
                {
                    if (cancellationTokenSource?.IsCancellationRequested != true)
                    {
                        result = func(param);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("RunWithParam failed", ex);
                }
                ToUiDispatcher(() => onCompleted(result), false, dispatcherPriority);
            });
        }
    }
}
