using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.UI.Schedule.Models;
using Brireria.UI.Schedule.ViewModel.LeftProgramList;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// The schedule list; its DataContext is a LocalScheduleListUCViewModel. A row's name is edited
    /// in place while IsEdit is set; leaving the box or Enter ends the edit.
    /// </summary>
    public partial class ScheduleListUC : UserControl
    {
        public ScheduleListUC()
        {
            InitializeComponent();
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as LocalScheduleListUCViewModel)?.CheckIsMultiSelect();
        }

        private void Name_LostFocus(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ScheduleModel model && model.IsEdit)
            {
                model.IsEdit = false;
            }
        }

        private void Name_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Name_LostFocus(sender, e);
            }
        }

        private void Name_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox box && box.IsVisible)
            {
                box.Dispatcher.InvokeAsync(() =>
                {
                    box.Focus();
                    box.SelectAll();
                });
            }
        }
    }
}
