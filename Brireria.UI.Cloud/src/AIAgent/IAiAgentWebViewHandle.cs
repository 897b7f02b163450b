/*
 * Disposable web view handle that can stop, clear its source and report initialization.
 */
using System;

namespace Brireria.UI.Cloud.AIAgent;

public interface IAiAgentWebViewHandle : IDisposable
{
    bool IsInitialized { get; }

    void Stop();

    void ClearSource();
}
