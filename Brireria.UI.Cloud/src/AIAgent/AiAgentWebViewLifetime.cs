using System;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// Tears the AI window's web view down once, in order: navigation handlers off; if the core exists,
/// core handlers off and Stop; then ClearSource and Dispose. A failing step is logged and the rest
/// still run.
/// </summary>
internal sealed class AiAgentWebViewLifetime
{
    private bool _cleanedUp;

    public Action<string>? DebugLogger { get; set; }

    public Action<string, Exception>? ErrorLogger { get; set; }

    /// <summary>
    /// False when the teardown already ran.
    /// </summary>
    public bool TryCleanup(IAiAgentWebViewHandle handle, Action detachNavigationHandlers, Action detachCoreHandlers)
    {
        if (_cleanedUp)
        {
            return false;
        }

        _cleanedUp = true;
        Run("detach navigation handlers", detachNavigationHandlers);
        if (handle.IsInitialized)
        {
            Run("detach core handlers", detachCoreHandlers);
            Run("stop", handle.Stop);
        }

        Run("clear source", handle.ClearSource);
        Run("dispose", handle.Dispose);
        return true;
    }

    private void Run(string step, Action action)
    {
        try
        {
            action();
            DebugLogger?.Invoke("WebView cleanup: " + step + " done.");
        }
        catch (Exception e)
        {
            ErrorLogger?.Invoke("WebView cleanup: " + step + " failed.", e);
        }
    }
}
