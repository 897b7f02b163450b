/*
 * Modal sign-in window that, once loaded, covers the main window by copying its position and
 * rendered size, and hands itself to the login view model. Both ShowLogin overloads build the
 * window with an owner and block in ShowDialog until it closes.
 */
using System.Windows;
using Brireria.UI.Cloud.Login.ViewModels;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Cloud.Login.Views
{
    /// <summary>
    /// 登录窗口
    /// </summary>
    public partial class CloudLoginWindow : MaskWindow
    {
        public CloudLoginWindow()
        {
            InitializeComponent();
        }

        protected override void onLoaded(object sender, RoutedEventArgs e)
        {
            // Manual placement is needed for the Left and Top below to apply; it replaces the
            // CenterOwner set in ShowLogin.
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            Left = Application.Current.MainWindow?.Left ?? 0;
            Top = Application.Current.MainWindow?.Top ?? 0;
            // Without a main window the size falls back to 1366 by 766 at position 0,0.
            Width = Application.Current.MainWindow?.ActualWidth ?? 1366;
            Height = Application.Current.MainWindow?.ActualHeight ?? 766;
            if (LoginViewControl.DataContext is CloudLoginViewModel viewModel)
            {
                viewModel.SetLoginWindow(this);
            }
        }

        /// <summary>
        /// 显示登录窗口
        /// </summary>
        public static bool? ShowLogin()
        {
            var window = new CloudLoginWindow()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            return window.ShowDialog();
        }

        /// <summary>
        /// 显示登录窗口
        /// </summary>
        public static bool? ShowLogin(Window owner)
        {
            var window = new CloudLoginWindow()
            {
                Owner = owner,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            return window.ShowDialog();
        }
    }
}
