using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.CommonConfig.Helper;
using Brireria.Core.TaskCenter;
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
        /// Devices found by the search and validated, one per serial number; the main window lists them.
        /// </summary>
        public static ObservableCollection<DeviceModel> Devices { get; } = new ObservableCollection<DeviceModel>();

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

            StartDeviceSearch();

            // The task manager registers its executor and starts its queue when first used.
            _ = TaskCenterManager.Instance;

            MainWindow = new MainWindow();
            MainWindow.Show();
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
        /// A device that answered the search is listed once it is validated; a new address replaces the old entry.
        /// </summary>
        private static async void OnDeviceFound(DeviceModel device)
        {
            if (!await _validator.ValidateDeviceAsync(device.Ip, device.TerminalEntrancePortHttps))
            {
                return;
            }

            Current?.Dispatcher.InvokeAsync(() =>
            {
                var index = Devices.ToList().FindIndex(d => d.Sn == device.Sn);
                if (index < 0)
                {
                    Devices.Add(device);
                }
                else if (Devices[index].Ip != device.Ip)
                {
                    Devices[index] = device;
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
