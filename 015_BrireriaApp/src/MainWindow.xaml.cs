using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Base.MessageCenter;
using Brireria.Base.Log;
using Brireria.Base.Network.Dhcp;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;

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

        public MainWindow()
        {
            InitializeComponent();
            DeviceList.ItemsSource = App.Devices;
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
        /// The selected device goes to the pages as the selected tree item.
        /// </summary>
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeviceList.SelectedItem is DeviceModel device)
            {
                MessageCenter.Instance.Publish(this, new MessageEventArgs("SelectDeviceTreeItem", new TreeDeviceItemModel(device)));
            }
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
