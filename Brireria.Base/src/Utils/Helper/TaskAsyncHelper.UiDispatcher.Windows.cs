using System.Windows;
using System.Windows.Threading;

namespace Brireria.Base.Utils.Helper
{
    public static partial class TaskAsyncHelper
    {
        /// <summary>
        /// Runs the action on the UI dispatcher: waits for it when isSync, else queues it at the
        /// given priority. Without a WPF application (or on the UI thread with isSync) it runs at once.
        /// </summary>
        public static void ToUiDispatcher(Action action, bool isSync = false, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Dispatcher? dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || (isSync && dispatcher.CheckAccess()))
            {
                action();
            }
            else if (isSync)
            {
                dispatcher.Invoke(action, priority);
            }
            else
            {
                dispatcher.InvokeAsync(action, priority);
            }
        }
    }
}
