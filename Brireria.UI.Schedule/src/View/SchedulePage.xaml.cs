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
            // Each reload of the list from the database (an import among them) reads the editor's programs again.
            viewModel.ScheduleListUCDataContext.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(viewModel.ScheduleListUCDataContext.ScheduleLists) && viewModel.ScheduleEditControl.DataContext is ScheduleEditViewModel edit)
                {
                    edit.PlayListViewModel.Load();
                }
            };
            Loaded += (s, e) =>
            {
                viewModel.LoadCommand.Execute(null);
                viewModel.ScheduleListUCDataContext.LoadedCommand.Execute(null);
            };
        }
    }
}
