using System.Windows;
using Brireria.UI.Program.ViewModel;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// Picks one program; DialogResult is true when one was chosen (ProgramSelectViewModel.SelectedItem).
    /// </summary>
    public partial class ProgramSelectWindow : Window
    {
        public ProgramSelectWindow()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as ProgramSelectViewModel)?.SelectedItem != null)
            {
                DialogResult = true;
            }
        }
    }
}
