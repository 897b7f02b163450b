using System.Windows;

namespace Brireria.UI.Common.Component.UIHelper
{
    /// <summary>
    /// Window placement shared by the mask windows.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Places the window exactly over the main window; without one, at 0,0 and 1366x766.
        /// </summary>
        public static void CoverMainWindow(Window window)
        {
            var main = Application.Current?.MainWindow;
            if (main == window)
            {
                main = null;
            }

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = main?.Left ?? 0;
            window.Top = main?.Top ?? 0;
            window.Width = main?.ActualWidth ?? 1366;
            window.Height = main?.ActualHeight ?? 766;
        }
    }
}
