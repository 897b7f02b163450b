/*
 * Modeless mask window that shows a percentage and a status line, both set by callers through
 * UpdateProgress.
 */
using System.Windows;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Cloud.AIAgent;

public partial class TipsMessageWindow : MaskWindow
{
    public TipsMessageWindow()
    {
        InitializeComponent();
    }

    public static TipsMessageWindow Show(Window ownerWindow)
    {
        var messageWindow = new TipsMessageWindow()
        {
            Owner = ownerWindow,
        };
        messageWindow.Show();
        return messageWindow;
    }

    private void TipsMessageWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
    }
    
    /// <summary>
    /// Writes the integer as given with a percent sign, e.g. 42 becomes "42%"; no clamping is done.
    /// </summary>
    public void UpdateProgress(int percent, string statusText)
    {
        PercentText.Text = $"{percent}%";
        StatusText.Text = statusText;
    }
}
