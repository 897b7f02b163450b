using System.IO;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Core.TaskCenter;
using Config;

namespace Brireria
{
    /// <summary>
    /// The start: creates and joins the parts that nothing else starts, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Directory.CreateDirectory(CommonFolderHelper.RootPath);
            NLogHelper.LogInfo($"App start {CommonAppConfig.VersionName} root={CommonFolderHelper.RootPath}");

            // The task manager registers its executor and starts its queue when first used.
            _ = TaskCenterManager.Instance;

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            TaskCenterManager.Instance.Shutdown();
            base.OnExit(e);
        }
    }
}
