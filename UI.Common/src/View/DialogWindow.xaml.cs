using System.Windows;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// A confirm dialog over the main window; its DataContext is a DialogBoxViewModel. Confirming
    /// runs ConfirmCallback and ShowDialog returns true; cancelling returns false.
    /// </summary>
    public partial class DialogWindow : MaskWindow
    {
        /// <param name="isOwnedByMainWindow">true: the main window owns the dialog, so it stays above it.</param>
        public DialogWindow(bool isOwnedByMainWindow)
        {
            InitializeComponent();
            DataContext = new DialogBoxViewModel();
            if (isOwnedByMainWindow && Application.Current?.MainWindow is { } main && main != this)
            {
                Owner = main;
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as DialogBoxViewModel)?.ConfirmCallback?.Invoke();
            DialogResult = true;
        }
    }
}
