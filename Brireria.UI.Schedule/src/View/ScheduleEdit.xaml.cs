using System.Windows.Controls;
using Brireria.UI.Schedule.ViewModel;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// The schedule editor; one shared instance, whose DataContext is its ScheduleEditViewModel.
    /// </summary>
    public partial class ScheduleEdit : UserControl
    {
        private ScheduleEdit()
        {
            InitializeComponent();
            DataContext = new ScheduleEditViewModel();
        }

        public static ScheduleEdit Instance { get; } = new ScheduleEdit();
    }
}
