namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// Whether the AI window may talk to its page: not once cleanup is requested (for good), nor while
/// it is hidden for reuse.
/// </summary>
internal sealed class AiAgentWebInteractionGate
{
    public bool IsCleanupRequested { get; private set; }

    public bool IsHiddenForReuse { get; private set; }

    public void HideForReuse()
    {
        IsHiddenForReuse = true;
    }

    public void ShowForReuse()
    {
        IsHiddenForReuse = false;
    }

    public void RequestCleanup()
    {
        IsCleanupRequested = true;
    }
}
