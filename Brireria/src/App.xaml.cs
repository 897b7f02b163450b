using System.IO;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.CommonConfig.Helper;
using Brireria.Bll.Model.Device;
using Brireria.Core.TaskCenter;
using Brireria.UI.Cloud.Login;
using Brireria.UI.Cloud.Login.ViewModels;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using brireria.Core.Device.Discovery;
using brireria.Core.Device.Model.Device;
using Config;

namespace Brireria
{
    /// <summary>
    /// The start: creates and joins the parts that nothing else starts, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private static readonly DeviceUdpValidator _validator =
            new DeviceUdpValidator(new DefaultHttpClient(), new SubnetValidator(), new ValidationResultCache());

        /// <summary>
        /// Devices found by the search and validated, one per serial number; selecting one publishes
        /// "SelectDeviceTreeItem".
        /// </summary>
        public static DeviceTreeViewModel DeviceTree { get; } = new DeviceTreeViewModel();

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Directory.CreateDirectory(CommonFolderHelper.RootPath);
            NLogHelper.LogInfo($"App start {CommonAppConfig.VersionName} root={CommonFolderHelper.RootPath}");

            // The saved language; English when none is saved.
            var language = CommonConfigSp.GetInstance().GetCurLanguage() ?? LanguageType.English;
            CommonAppConfig.AppCurrentLanguage = language;
            LangUsedToView.Instance.CurrentLang = language;

            // The node of the last sign-in, else the first of config/ServerNodes.json: config files come from it.
            var node = CloudConfigSp.GetInstance().GetUserInfo().NodeHost ??
                       CloudSelectNodeViewModel.LoadNodes().FirstOrDefault()?.NodeHost;
            ConfigFileHelper.Init(node);

            StartDeviceSearch();

            // The task manager registers its executor and starts its queue when first used.
            _ = TaskCenterManager.Instance;

            MainWindow = new MainWindow();
            MainWindow.Show();

            // A token from the platform's sign-in page: --token <token>. LoginByTokenAsync would take the node
            // chosen in this process, which a fresh start has not got, so the token goes to the settings' node.
            var token = e.Args.SkipWhile(a => a != "--token").Skip(1).FirstOrDefault();
            if (!string.IsNullOrEmpty(token) && !await CloudLoginManager.Instance.LoginByKeyAndTokenAsync(node, token))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Cloud_login_failed"), ResultType.Fail);
            }
        }

        /// <summary>
        /// Starts (or restarts) the timed device search with a fresh validation cache; it searches at once.
        /// </summary>
        public static void StartDeviceSearch()
        {
            _validator.ClearCachedValidation();
            _ = DeviceDiscovery.Instance.StartSearchTimer(OnDeviceFound);
        }

        /// <summary>
        /// A device that answered the search is listed once it is validated; a listed one takes its new address.
        /// </summary>
        private static async void OnDeviceFound(DeviceModel device)
        {
            if (!await _validator.ValidateDeviceAsync(device.Ip, device.TerminalEntrancePortHttps))
            {
                return;
            }

            Current?.Dispatcher.InvokeAsync(() =>
            {
                var listed = DeviceTree.Items.OfType<TreeDeviceItemModel>().FirstOrDefault(i => i.DeviceModel?.Sn == device.Sn);
                if (listed == null)
                {
                    DeviceTree.Items.Add(new TreeDeviceItemModel(device));
                }
                else if (listed.DeviceModel!.Ip != device.Ip)
                {
                    // A new item, so the list shows the new address; a selected one stays selected.
                    var selected = DeviceTree.SelectedItem == listed;
                    var item = new TreeDeviceItemModel(device);
                    DeviceTree.Items[DeviceTree.Items.IndexOf(listed)] = item;
                    if (selected)
                    {
                        DeviceTree.SelectedItem = item;
                    }
                }
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DeviceDiscovery.Instance.StopSearchTimer();
            TaskCenterManager.Instance.Shutdown();
            base.OnExit(e);
        }
    }
}
