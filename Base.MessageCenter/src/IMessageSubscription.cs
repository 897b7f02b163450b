/*
 * The handle returned by Subscribe; disposing it ends that subscription.
 */
using System;

namespace Base.MessageCenter
{
    public interface IMessageSubscription : IDisposable
    {
        string MessageType { get; }

        bool IsDisposed { get; }
    }
}
