/*
 * Immutable payload types for the message center. MessageEventArgs carries a message type, the
 * current data, optional previous data and optional tracing fields. ScreenSourceSwitchMessage
 * bundles the details of a screen source switch for use as such data.
 */
using System;

namespace Base.MessageCenter
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string messageType, object? data, object? oldData = null, string? perfPublishSource = null, string? perfCorrelationId = null)
        {
            // MessageType is not checked here; MessageCenter.Publish rejects null or whitespace
            // types.
            MessageType = messageType;
            OldData = oldData;
            Data = data;
            PerfPublishSource = perfPublishSource;
            PerfCorrelationId = perfCorrelationId;
        }

        public string MessageType { get; }

        public object? OldData { get; }

        public object? Data { get; }

        /// <summary>
        /// When null, MessageCenter trace lines show it, and PerfCorrelationId, as "-".
        /// </summary>
        public string? PerfPublishSource { get; }

        public string? PerfCorrelationId { get; }
    }

    public class ScreenSourceSwitchMessage
    {
        public string Sn { get; }
        public bool IsInternalSource { get; }
        public string Name { get; }
        public string CorrelationId { get; }

        public ScreenSourceSwitchMessage(string sn, bool isInternalSource, string name, string correlationId)
        {
            Sn = sn;
            IsInternalSource = isInternalSource;
            Name = name;
            CorrelationId = correlationId;
        }
    }
}
