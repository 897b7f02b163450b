using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.BLL.Cloud.Login.Models;
using Config;

namespace Brireria.UI.Cloud.Login.ViewModels;

/// <summary>
/// The node list of the sign-in pop-up. Choosing a node opens its sign-in page in the browser and
/// closes the pop-up.
/// </summary>
public class CloudSelectNodeViewModel : LifecycleViewModelBase
{
    public CloudSelectNodeViewModel()
    {
        LoginCommand = new DelegateCommand<object>(OnLogin);
    }

    /// <summary>
    /// Closes the pop-up; set by the view once loaded.
    /// </summary>
    public Action? OnCloseAction { get; set; }

    public List<ServerNode> Nodes { get; } = LoadNodes();

    /// <summary>
    /// Takes the chosen ServerNode as parameter.
    /// </summary>
    public ICommand LoginCommand { get; }

    /// <summary>
    /// The nodes of the settings file shipped with the app (config/ServerNodes.json); empty when it
    /// is missing or unreadable.
    /// </summary>
    public static List<ServerNode> LoadNodes()
    {
        var json = FileManager.StringFromFile(CommonFolderHelper.GetStartupPath("ServerNodes.json", "config"));
        return iJsonConvert.DeserializeObject<List<ServerNode>>(json) ?? new List<ServerNode>();
    }

    /// <summary>
    /// A node without a platform host only gets the manager's prompt; the pop-up stays open.
    /// </summary>
    private void OnLogin(object parameter)
    {
        var node = parameter as ServerNode;
        CloudLoginManager.Instance.GotoLoginBrowser(node);
        if (!string.IsNullOrWhiteSpace(node?.PlatformHost))
        {
            OnCloseAction?.Invoke();
        }
    }
}
