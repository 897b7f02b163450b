using System.IO;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.CommonConfig.Helper;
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

            // The saved language; English when none is saved.
            var language = CommonConfigSp.GetInstance().GetCurLanguage() ?? LanguageType.English;
            CommonAppConfig.AppCurrentLanguage = language;
            LangUsedToView.Instance.CurrentLang = language;

            // Config files from the node of the saved sign-in.
            ConfigFileHelper.Init(CloudConfigSp.GetInstance().GetUserInfo().NodeHost);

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
