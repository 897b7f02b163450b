using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Base.Network.Dhcp;
using Brireria.Bll.Model.Device;
using Brireria.UI.Cloud.AIAgent;
using Brireria.UI.Cloud.Login;
using Brireria.UI.Cloud.Login.Views;
using Config.Models;

namespace Brireria
{
    /// <summary>
    /// The device list, the schedule page and the few buttons of the start.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each address it hands out is followed by a device search.
        /// </summary>
        private readonly DhcpServer _dhcpServer = new DhcpServer { SearchAction = App.StartDeviceSearch };

        /// <summary>
        /// The one AI agent window: hidden rather than closed, then shown again; null once it is closed.
        /// </summary>
        private AiAgentWindow? _aiAgentWindow;

        public MainWindow()
        {
            InitializeComponent();
            DeviceList.DataContext = App.DeviceTree;
            InterfaceBox.ItemsSource = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && GetIpv4(n) != null)
                .ToList();
            InterfaceBox.SelectedIndex = 0;
            Closed += (_, _) => _dhcpServer.Stop();

            // The stored sign-in, then each sign-in or sign-out (these may come from a worker thread).
            ShowUser(CloudLoginManager.Instance.GetCurrentUser());
            CloudLoginManager.Instance.OnLoginCompleted += user => Dispatcher.InvokeAsync(() => ShowUser(user));
            CloudLoginManager.Instance.OnLogout += () => Dispatcher.InvokeAsync(() => ShowUser(null));
        }

        /// <summary>
        /// The signed-in user's name, or that nobody is signed in.
        /// </summary>
        private void ShowUser(CloudUserInfo? user)
        {
            UserText.Text = user == null ? "Not signed in" : user.UserName;
        }

        private static System.Net.IPAddress? GetIpv4(NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().UnicastAddresses
                .FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
        }

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            await CloudLoginManager.Instance.ShowLoginWindowAsync();
        }

        /// <summary>
        /// The sign-in form (node, user name, password, code).
        /// </summary>
        private void PasswordLogin_Click(object sender, RoutedEventArgs e)
        {
            CloudLoginWindow.ShowLogin(this);
        }

        private async void Logout_Click(object sender, RoutedEventArgs e)
        {
            await CloudLoginManager.Instance.Logout();
        }

        /// <summary>
        /// Signs in first when needed; the window takes the selected device's resolution (1920x1080 without one).
        /// </summary>
        private async void AiAgent_Click(object sender, RoutedEventArgs e)
        {
            if (!CloudLoginManager.Instance.IsLoggedIn())
            {
                await CloudLoginManager.Instance.ShowLoginWindowAsync();
                return;
            }

            // Renews the token and user info while the page opens (signs out if renewal fails).
            _ = CloudLoginManager.Instance.RefreshTokenAndUserInfoIfNeededAsync();
            var device = (App.DeviceTree.SelectedItem as TreeDeviceItemModel)?.DeviceModel;
            var width = device?.Width > 0 ? device.Width : 1920;
            var height = device?.Height > 0 ? device.Height : 1080;
            if (_aiAgentWindow == null)
            {
                _aiAgentWindow = new AiAgentWindow(width, height);
                _aiAgentWindow.Closed += (_, _) => _aiAgentWindow = null;
                _aiAgentWindow.Show();
                return;
            }

            _aiAgentWindow.ShowForReuse();
            await _aiAgentWindow.ApplyReferenceContextAsync(width, height, "");
        }

        private void Watermark_Click(object sender, RoutedEventArgs e)
        {
            AiWatermarkSettingsWindow.ShowDialog(this);
        }

        /// <summary>
        /// Serves addresses on the chosen interface, from its own IPv4 address.
        /// </summary>
        private void Dhcp_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var networkInterface = (NetworkInterface)InterfaceBox.SelectedItem;
                _dhcpServer.NetworkInterface = networkInterface;
                _dhcpServer.Ip = GetIpv4(networkInterface)!;
                _dhcpServer.Start();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("DHCP server start failed", ex);
                DhcpButton.IsChecked = false;
            }
        }

        private void Dhcp_Unchecked(object sender, RoutedEventArgs e)
        {
            _dhcpServer.Stop();
        }
    }
}
