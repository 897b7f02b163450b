/*
 * Two IMessageDispatcher implementations. One posts foreground work to the WPF application
 * dispatcher, the other runs it inline; both send background work to the thread pool.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Base.MessageCenter
{
    internal sealed class WpfMessageDispatcher : IMessageDispatcher
    {
        public void Post(Action action, DispatcherPriority priority)
        {
            ArgumentNullException.ThrowIfNull(action);

            Dispatcher? dispatcher = Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                // With no WPF application, foreground work runs synchronously on the caller
                // instead of being dropped.
                action();
                return;
            }

            // The work is queued without waiting, so the publisher returns before the handler
            // runs.
            dispatcher.InvokeAsync(action, priority);
        }

        public void PostBackground(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            _ = Task.Run(action);
        }
    }

    internal sealed class ImmediateMessageDispatcher : IMessageDispatcher
    {
        public void Post(Action action, DispatcherPriority priority)
        {
            ArgumentNullException.ThrowIfNull(action);
            // Priority is ignored and the action runs on the caller, giving synchronous, ordered
            // delivery.
            action();
        }

        public void PostBackground(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            _ = Task.Run(action);
        }
    }
}
