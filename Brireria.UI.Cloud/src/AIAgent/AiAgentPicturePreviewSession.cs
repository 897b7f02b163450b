using System;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// Keeps at most one preview open: a new picture goes to the open preview, else opens one.
/// </summary>
internal sealed class AiAgentPicturePreviewSession
{
    private readonly Func<string, IAiAgentPicturePreviewWindow> _windowFactory;
    private IAiAgentPicturePreviewWindow? _current;

    public AiAgentPicturePreviewSession(Func<string, IAiAgentPicturePreviewWindow> windowFactory)
    {
        _windowFactory = windowFactory;
    }

    /// <summary>
    /// Opening is modal: it returns once the preview has closed.
    /// </summary>
    public void ShowOrUpdate(string path)
    {
        if (_current != null)
        {
            _current.UpdateImagePath(path);
            return;
        }

        var window = _windowFactory(path);
        window.Closed += (_, _) =>
        {
            if (ReferenceEquals(_current, window))
            {
                _current = null;
            }
        };
        _current = window;
        window.ShowDialog();
    }

    public void CloseCurrent()
    {
        var window = _current;
        _current = null;
        window?.Close();
    }
}
