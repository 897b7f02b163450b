/*
 * Lets MessageCenter queue handler calls on a UI thread or in the background.
 */
using System;
using System.Windows.Threading;

namespace Base.MessageCenter
{
    internal interface IMessageDispatcher
    {
        void Post(Action action, DispatcherPriority priority);

        void PostBackground(Action action);
    }
}
