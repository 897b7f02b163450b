using System.Windows.Controls;
using Brireria.UI.Schedule.ViewModel;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// The schedule page: the list on the left, the shared editor on the right. On load the page
    /// hands its callbacks to the list first, then the list reads the schedules.
    /// </summary>
    public partial class SchedulePage : UserControl
    {
        public SchedulePage()
        {
            InitializeComponent();
            var viewModel = new SchedulePageViewModel();
            DataContext = viewModel;
            Loaded += (s, e) =>
            {
                viewModel.LoadCommand.Execute(null);
                viewModel.ScheduleListUCDataContext.LoadedCommand.Execute(null);
            };
        }
    }
}
