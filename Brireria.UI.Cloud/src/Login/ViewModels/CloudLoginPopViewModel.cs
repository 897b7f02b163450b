using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Cloud.Login.ViewModels;

/// <summary>
/// The sign-in pop-up of the toolbar: its toolbar action opens the sign-in.
/// </summary>
public class CloudLoginPopViewModel : LifecycleViewModelBase
{
    /// <summary>
    /// The toolbar action the pop-up sends on any click: sign in.
    /// </summary>
    internal const int LoginAction = 4;

    public CloudLoginPopViewModel()
    {
        ToolbarCommand = new DelegateCommand<object>(OnToolbarAction);
    }

    /// <summary>
    /// Asks the view to close the pop-up.
    /// </summary>
    public event Action? RequestClose;

    public ICommand ToolbarCommand { get; }

    private async void OnToolbarAction(object action)
    {
        if (action is not LoginAction)
        {
            return;
        }

        RequestClose?.Invoke();
        await CloudLoginManager.Instance.ShowLoginWindowAsync();
    }
}
