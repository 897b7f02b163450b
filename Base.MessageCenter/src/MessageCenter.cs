/*
 * Routes string-keyed messages from publishers to subscribed handlers, running each handler on the
 * UI dispatcher, on the thread pool or on the publishing thread, as chosen at subscription. Two
 * dictionaries share one lock: the handler lists for each message type, and the last message
 * published for each type, which sticky subscribers receive when they subscribe. Publish records
 * the message and copies the handler list under the lock, then dispatches outside it. Handler
 * exceptions are caught and logged per handler, and a fixed set of message types gets debug
 * tracing. Subscribe returns a handle whose Dispose calls Unsubscribe at most once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Base.MessageCenter
{
    public class MessageCenter
    {
        /// <summary>
        /// Guards only the lazy creation of the shared instance; handler and last-message state use
        /// _handlerLock.
        /// </summary>
        private static readonly object ObjLock = new object();
        private static MessageCenter _instance;
        /// <summary>
        /// Decides how Dispatcher and Background registrations are run, and is fixed at
        /// construction.
        /// </summary>
        private readonly IMessageDispatcher _dispatcher;
        private readonly object _handlerLock = new object();
        /// <summary>
        /// Keys are ordinal, so message types that differ only in case are separate. Each list
        /// holds at most one registration per delegate, and a list is removed once it becomes
        /// empty.
        /// </summary>
        private readonly Dictionary<string, List<MessageHandlerRegistration>> _messageHandlerDict =
            new Dictionary<string, List<MessageHandlerRegistration>>(StringComparer.Ordinal);
        /// <summary>
        /// Keeps the latest message for each type even when nobody is subscribed, so a later sticky
        /// Subscribe can replay it; entries are replaced but never removed.
        /// </summary>
        private readonly Dictionary<string, MessageEventArgs> _lastMessageDict =
            new Dictionary<string, MessageEventArgs>(StringComparer.Ordinal);

        /// <summary>
        /// Checks without the lock first, then checks again inside it, so that racing first callers
        /// create only one instance. The public constructor still allows separate instances that
        /// share no state with this one.
        /// </summary>
        public static MessageCenter Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (ObjLock)
                {
                    if (_instance == null)
                    {
                        _instance = new MessageCenter();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Uses the WPF dispatcher; the internal overload lets another IMessageDispatcher, such as
        /// ImmediateMessageDispatcher, be supplied.
        /// </summary>
        public MessageCenter()
            : this(new WpfMessageDispatcher())
        {
        }

        internal MessageCenter(IMessageDispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        /// <summary>
        /// 订阅消息
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="eventHandler">回调方法</param>
        /// <param name="isStick">true 表示粘性通知，用于订阅者 滞后 或 滞留 消息</param>
        /// <returns></returns>
        public IMessageSubscription Subscribe(
            string messageType,
            EventHandler<MessageEventArgs> eventHandler,
            bool isStick = false,
            DispatcherPriority priority = DispatcherPriority.DataBind,
            MessageDispatchMode dispatchMode = MessageDispatchMode.Dispatcher)
        {
            // All checks run before the lock is taken, so invalid arguments change nothing.
            ValidateMessageType(messageType);
            ArgumentNullException.ThrowIfNull(eventHandler);
            ValidateDispatchMode(dispatchMode);

            MessageEventArgs? lastMessage = null;
            lock (_handlerLock)
            {
                if (!_messageHandlerDict.TryGetValue(messageType, out var handlers))
                {
                    handlers = new List<MessageHandlerRegistration>();
                    _messageHandlerDict[messageType] = handlers;
                }

                // Delegates compare by target and method, so subscribing the same handler twice
                // keeps the first registration and its dispatch mode. The second call still
                // returns its own handle and can still trigger a sticky replay.
                if (!handlers.Exists(registration => registration.Handler == eventHandler))
                {
                    handlers.Add(new MessageHandlerRegistration(eventHandler, dispatchMode));
                }

                // The last message is read under the same lock as the registration, but it is
                // replayed only after the lock is released.
                if (isStick)
                {
                    _lastMessageDict.TryGetValue(messageType, out lastMessage);
                }
            }

            // The replay goes only to this handler, with the center itself as sender and the
            // subscriber's own priority; existing subscribers are not notified again.
            if (lastMessage is not null)
            {
                DispatchHandler(messageType, new MessageHandlerRegistration(eventHandler, dispatchMode), this, lastMessage, priority);
            }
            LogSubscriptionChanged(messageType, "Subscribe");
            // Handles for the same type and delegate share one registration, so disposing any of
            // them removes it for all.
            return new MessageSubscription(this, messageType, eventHandler);
        }

        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="eventHandler"></param>
        public void Unsubscribe(string messageType, EventHandler<MessageEventArgs> eventHandler)
        {
            ValidateMessageType(messageType);
            ArgumentNullException.ThrowIfNull(eventHandler);

            bool removed = false;
            lock (_handlerLock)
            {
                // An unknown type or handler is a no-op and logs nothing.
                if (!_messageHandlerDict.TryGetValue(messageType, out var handlers))
                {
                    return;
                }

                removed = handlers.RemoveAll(registration => registration.Handler == eventHandler) > 0;
                // Dropping empty lists keeps the diagnostic count at zero and lets the next
                // Subscribe start a fresh list.
                if (handlers.Count == 0)
                {
                    _messageHandlerDict.Remove(messageType);
                }
            }
            if (removed)
            {
                LogSubscriptionChanged(messageType, "Unsubscribe");
            }
        }

        /// <summary>
        /// 广播消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        public void Publish(object sender, MessageEventArgs message, DispatcherPriority priority = DispatcherPriority.DataBind)
        {
            ArgumentNullException.ThrowIfNull(message);
            ValidateMessageType(message.MessageType);

            var messageType = message.MessageType;
            MessageHandlerRegistration[] handlers;
            lock (_handlerLock)
            {
                // The message is stored before the handler check, so a message published with no
                // subscribers is still replayed to later sticky subscribers.
                _lastMessageDict[messageType] = message;
                // ToArray takes a snapshot, so handlers that subscribe or unsubscribe during
                // delivery neither change this round nor hit a modified-list error. A handler that
                // unsubscribes after the snapshot can still receive this message.
                handlers = _messageHandlerDict.TryGetValue(messageType, out var registeredHandlers)
                    ? registeredHandlers.ToArray()
                    : Array.Empty<MessageHandlerRegistration>();
            }

            if (handlers.Length == 0)
            {
                return;
            }

            if (ShouldTrace(messageType))
            {
                Brireria.Base.Log.NLogHelper.LogDebug($"[MessageCenter] Publish enqueue type={messageType} handlers={handlers.Length} source={message.PerfPublishSource ?? "-"} corr={message.PerfCorrelationId ?? "-"}");
            }
            DispatchHandlers(messageType, message, handlers, priority);
        }

        /// <summary>
        /// Counts registrations rather than handles, and takes the lock so the count is consistent
        /// at that moment.
        /// </summary>
        internal int GetSubscriberCountForDiagnostics(string messageType)
        {
            ValidateMessageType(messageType);
            lock (_handlerLock)
            {
                return _messageHandlerDict.TryGetValue(messageType, out var handlers) ? handlers.Count : 0;
            }
        }

        /// <summary>
        /// Delivers in subscription order. For Dispatcher and Background modes this only queues
        /// work, so the end trace marks that queuing is done, not that the handlers have finished.
        /// </summary>
        private void DispatchHandlers(
            string messageType,
            MessageEventArgs message,
            IReadOnlyCollection<MessageHandlerRegistration> handlers,
            DispatcherPriority priority)
        {
            var shouldTrace = ShouldTrace(messageType);
            if (shouldTrace)
            {
                Brireria.Base.Log.NLogHelper.LogDebug($"[MessageCenter] Dispatch begin type={messageType} handlers={handlers.Count} source={message.PerfPublishSource ?? "-"} corr={message.PerfCorrelationId ?? "-"}");
            }
            foreach (var handler in handlers)
            {
                DispatchHandler(messageType, handler, null, message, priority);
            }
            if (shouldTrace)
            {
                Brireria.Base.Log.NLogHelper.LogDebug($"[MessageCenter] Dispatch end type={messageType} handlers={handlers.Count} source={message.PerfPublishSource ?? "-"} corr={message.PerfCorrelationId ?? "-"}");
            }
        }

        private void DispatchHandler(
            string messageType,
            MessageHandlerRegistration registration,
            object sender,
            MessageEventArgs message,
            DispatcherPriority priority)
        {
            // Priority applies only to Dispatcher mode; Background and PublisherThread ignore it.
            // A PublisherThread handler runs to completion before the loop in DispatchHandlers
            // moves on, so a slow one delays the handlers after it.
            switch (registration.DispatchMode)
            {
                case MessageDispatchMode.Dispatcher:
                    _dispatcher.Post(() => InvokeHandler(messageType, registration, sender, message), priority);
                    break;
                case MessageDispatchMode.Background:
                    _dispatcher.PostBackground(() => InvokeHandler(messageType, registration, sender, message));
                    break;
                case MessageDispatchMode.PublisherThread:
                    InvokeHandler(messageType, registration, sender, message);
                    break;
                default:
                    // ValidateDispatchMode in Subscribe keeps stored modes within the three
                    // defined values.
                    throw new ArgumentOutOfRangeException(nameof(registration.DispatchMode), registration.DispatchMode, "Unsupported message dispatch mode.");
            }
        }

        /// <summary>
        /// Runs one handler and logs any exception together with the handler name. A failing
        /// handler therefore neither stops the others nor propagates to the publisher or to a pool
        /// task.
        /// </summary>
        private static void InvokeHandler(
            string messageType,
            MessageHandlerRegistration registration,
            object sender,
            MessageEventArgs message)
        {
            var shouldTrace = ShouldTraceHandler(messageType);
            // The name is built only when tracing, since it uses reflection; the error path builds
            // its own.
            var handlerName = shouldTrace ? GetHandlerName(registration.Handler) : string.Empty;
            if (shouldTrace)
            {
                Brireria.Base.Log.NLogHelper.LogDebug($"[MessageCenter] Handler begin type={messageType} handler={handlerName} mode={registration.DispatchMode} source={message.PerfPublishSource ?? "-"} corr={message.PerfCorrelationId ?? "-"}");
            }
            try
            {
                registration.Handler.Invoke(sender, message);
            }
            catch (Exception ex)
            {
                Brireria.Base.Log.NLogHelper.LogError(
                    $"[MessageCenter] Handler failed type={messageType} handler={GetHandlerName(registration.Handler)} mode={registration.DispatchMode}",
                    ex);
            }

            if (shouldTrace)
            {
                Brireria.Base.Log.NLogHelper.LogDebug($"[MessageCenter] Handler end type={messageType} handler={handlerName} mode={registration.DispatchMode} source={message.PerfPublishSource ?? "-"} corr={message.PerfCorrelationId ?? "-"}");
            }
        }

        /// <summary>
        /// Matches ordinally against a fixed list. DeviceStatusChanged is a prefix match, so for
        /// example DeviceStatusChangedX is traced too.
        /// </summary>
        private static bool ShouldTrace(string messageType)
        {
            return messageType.Equals("SelectDeviceTreeItem", StringComparison.Ordinal)
                || messageType.StartsWith("DeviceStatusChanged", StringComparison.Ordinal)
                || messageType.Equals("TaskCenter_TaskStatusChanged", StringComparison.Ordinal)
                || messageType.Equals("TaskCenter_TaskGroupProgressChanged", StringComparison.Ordinal)
                || messageType.Equals("PlayListRefresh", StringComparison.Ordinal)
                || messageType.Equals("PublishCheckMessage", StringComparison.Ordinal);
        }

        /// <summary>
        /// A subset of ShouldTrace whose types also log begin and end lines around each handler
        /// call.
        /// </summary>
        private static bool ShouldTraceHandler(string messageType)
        {
            return messageType.Equals("SelectDeviceTreeItem", StringComparison.Ordinal)
                || messageType.StartsWith("DeviceStatusChanged", StringComparison.Ordinal);
        }

        /// <summary>
        /// Joins the runtime type of the target and the method name. For example, instance method
        /// OnTick on an A.B object yields A.B.OnTick, and a static method yields
        /// &lt;static&gt;.OnTick.
        /// </summary>
        private static string GetHandlerName(Delegate handler)
        {
            return (handler.Target?.GetType().FullName ?? "<static>") + "." + handler.Method.Name;
        }

        /// <summary>
        /// Rejects null, empty and whitespace-only types, such as three spaces, with an
        /// ArgumentException.
        /// </summary>
        private static void ValidateMessageType(string? messageType)
        {
            if (string.IsNullOrWhiteSpace(messageType))
            {
                throw new ArgumentException("Message type cannot be null or whitespace.", nameof(messageType));
            }
        }

        /// <summary>
        /// Catches out-of-range casts such as (MessageDispatchMode)3, which the enum type permits
        /// but DispatchHandler cannot run.
        /// </summary>
        private static void ValidateDispatchMode(MessageDispatchMode dispatchMode)
        {
            if (!Enum.IsDefined(typeof(MessageDispatchMode), dispatchMode))
            {
                throw new ArgumentOutOfRangeException(nameof(dispatchMode), dispatchMode, "Unsupported message dispatch mode.");
            }
        }

        /// <summary>
        /// The count is read after the change's lock was released, so it may already include a
        /// concurrent change.
        /// </summary>
        private void LogSubscriptionChanged(string messageType, string action)
        {
            if (!ShouldTrace(messageType))
            {
                return;
            }
            Brireria.Base.Log.NLogHelper.LogDebug($"[MessageCenter] {action} type={messageType} subscribers={GetSubscriberCountForDiagnostics(messageType)}");
        }

        /// <summary>
        /// Pairs a handler with its mode. It is immutable, so the snapshots taken in Publish can be
        /// read without the lock.
        /// </summary>
        private sealed class MessageHandlerRegistration
        {
            public MessageHandlerRegistration(EventHandler<MessageEventArgs> handler, MessageDispatchMode dispatchMode)
            {
                Handler = handler;
                DispatchMode = dispatchMode;
            }

            public EventHandler<MessageEventArgs> Handler { get; }

            public MessageDispatchMode DispatchMode { get; }
        }

        /// <summary>
        /// Holds the owner and the delegate so that Dispose can undo exactly this registration.
        /// </summary>
        private sealed class MessageSubscription : IMessageSubscription
        {
            private readonly MessageCenter _owner;
            private readonly EventHandler<MessageEventArgs> _eventHandler;
            /// <summary>
            /// 0 while active and 1 once disposed; it is an int so Interlocked can switch it.
            /// </summary>
            private int _disposed;

            public MessageSubscription(MessageCenter owner, string messageType, EventHandler<MessageEventArgs> eventHandler)
            {
                _owner = owner;
                MessageType = messageType;
                _eventHandler = eventHandler;
            }

            public string MessageType { get; }

            public bool IsDisposed => System.Threading.Volatile.Read(ref _disposed) == 1;

            public void Dispose()
            {
                // Exchange lets only the first of several racing Dispose calls reach Unsubscribe.
                if (System.Threading.Interlocked.Exchange(ref _disposed, 1) == 1)
                {
                    return;
                }

                _owner.Unsubscribe(MessageType, _eventHandler);
            }
        }
    }
}
