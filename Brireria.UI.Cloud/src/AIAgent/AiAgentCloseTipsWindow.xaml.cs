using System.Windows;
using Brireria.UI.Cloud.AIAgent.ViewModels;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// AI退出后台提示弹框: asks before the AI window goes to the background. True lets it go: at once
/// when no AI task waits in the queue, else after the user confirms and the task is cancelled.
/// </summary>
public partial class AiAgentCloseTipsWindow : LifecycleWindow
{
    public AiAgentCloseTipsWindow()
    {
        InitializeComponent();
        // The view model closes the dialog with true once it finds no queued task.
        DataContext = new AiAgentCloseTipsViewModel(() =>
        {
            if (IsVisible)
            {
                DialogResult = true;
            }
        });
    }

    public static bool? ShowDialog(Window owner)
    {
        return new AiAgentCloseTipsWindow { Owner = owner }.ShowDialog();
    }

    private async void Confirm_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is AiAgentCloseTipsViewModel viewModel)
        {
            await viewModel.CancelWaitAgicTask();
        }

        if (IsVisible)
        {
            DialogResult = true;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
