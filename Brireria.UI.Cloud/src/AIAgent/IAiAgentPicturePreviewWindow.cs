/*
 * Contract for a closable, modally shown preview window whose image path can change.
 */
using System;

namespace Brireria.UI.Cloud.AIAgent;

internal interface IAiAgentPicturePreviewWindow
{
    event EventHandler Closed;

    void ShowDialog();

    void UpdateImagePath(string imagePath);

    void Close();
}
