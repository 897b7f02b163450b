namespace Base.MessageCenter
{
    public enum MainCurrentControl
    {
        Upgrade,
    }

    /// <summary>
    /// Where a subscriber's handler runs.
    /// </summary>
    public enum MessageDispatchMode
    {
        /// <summary>
        /// 投递到 UI Dispatcher 线程执行，适用于需要直接操作 UI 控件的订阅方。
        /// </summary>
        Dispatcher,

        /// <summary>
        /// 投递到线程池后台执行，适用于耗时处理或需要避免阻塞 UI/发送线程的订阅方。
        /// </summary>
        Background,

        /// <summary>
        /// 在消息发布线程内同步执行，适用于线程语义和事件语义已经明确的快速回调。
        /// </summary>
        PublisherThread
    }
}
