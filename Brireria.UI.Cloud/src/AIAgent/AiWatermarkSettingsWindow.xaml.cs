/*
 * Hosts the AI watermark settings window: Show sets only the owner and opens it modelessly, while
 * ShowDialog also sizes it to the owner and blocks until it closes.
 */
using System.Windows;
using System.Windows.Input;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// AI 水印设置窗口
/// </summary>
public partial class AiWatermarkSettingsWindow : LifecycleWindow
{
    public AiWatermarkSettingsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 显示窗口
    /// </summary>
    public static AiWatermarkSettingsWindow Show(Window owner)
    {
        var window = new AiWatermarkSettingsWindow
        {
            Owner = owner
        };
        window.Show();
        return window;
    }

    /// <summary>
    /// 显示模态对话框
    /// </summary>
    public static bool? ShowDialog(Window? ownerWindow)
    {
        // A null owner falls back to the application's main window, whose ActualWidth and
        // ActualHeight then size this window.
        var owner = ownerWindow ?? Application.Current.MainWindow;
        var window = new AiWatermarkSettingsWindow
        {
            Owner = owner,
            Width = owner.ActualWidth,
            Height = owner.ActualHeight
        };
        return window.ShowDialog();
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Any mouse press on the grid closes the window.
        this.Close();
    }
}
