using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Base.Network.Dhcp;

namespace Brireria
{
    /// <summary>
    /// The device list, the schedule page and the few buttons of the start.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DhcpServer _dhcpServer = new DhcpServer();

        public MainWindow()
        {
            InitializeComponent();
            InterfaceBox.ItemsSource = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && GetIpv4(n) != null)
                .ToList();
            InterfaceBox.SelectedIndex = 0;
            Closed += (_, _) => _dhcpServer.Stop();
        }

        private static System.Net.IPAddress? GetIpv4(NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().UnicastAddresses
                .FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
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
