using System;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// Adapts AiAgentPicturePreviewWindow to IAiAgentPicturePreviewWindow (Window.ShowDialog returns a
/// result the session does not use).
/// </summary>
internal sealed class AiAgentPicturePreviewWindowHost : IAiAgentPicturePreviewWindow
{
    private readonly AiAgentPicturePreviewWindow _window;

    public AiAgentPicturePreviewWindowHost(string imagePath)
    {
        _window = new AiAgentPicturePreviewWindow(imagePath);
        _window.Closed += (_, e) => Closed?.Invoke(this, e);
    }

    public event EventHandler Closed;

    public void ShowDialog()
    {
        _window.ShowDialog();
    }

    public void UpdateImagePath(string imagePath)
    {
        _window.UpdateImagePath(imagePath);
    }

    public void Close()
    {
        _window.Close();
    }
}
