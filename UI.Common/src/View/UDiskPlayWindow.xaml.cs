using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// Picks a USB drive, the play mode and the device password for USB playback. OK runs
    /// ConfirmCommand with this window as the parameter; the command reads the choices and closes it.
    /// </summary>
    public partial class UDiskPlayWindow : MaskWindow
    {
        public UDiskPlayWindow()
        {
            InitializeComponent();
            DriveBox.ItemsSource = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .Select(d => d.RootDirectory.FullName)
                .ToList();
            DriveBox.SelectedIndex = DriveBox.Items.Count > 0 ? 0 : -1;
        }

        public string WindowTitle
        {
            get => TitleText.Text;
            set => TitleText.Text = value;
        }

        public ICommand? ConfirmCommand { get; set; }

        public string PlayPassword
        {
            get => PasswordInput.Password;
            set => PasswordInput.Password = value ?? "";
        }

        /// <summary>
        /// Plays the schedule straight from the drive.
        /// </summary>
        public bool PlayMode => PlayModeRadio.IsChecked == true;

        /// <summary>
        /// Copies the schedule from the drive to the device, then plays it.
        /// </summary>
        public bool CopyMode => CopyModeRadio.IsChecked == true;

        /// <summary>
        /// The chosen drive's root folder, empty when none.
        /// </summary>
        public string SelectedPath => DriveBox.SelectedItem as string ?? "";

        private void DriveBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmButton.IsEnabled = DriveBox.SelectedItem != null;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmCommand?.CanExecute(this) == true)
            {
                ConfirmCommand.Execute(this);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
