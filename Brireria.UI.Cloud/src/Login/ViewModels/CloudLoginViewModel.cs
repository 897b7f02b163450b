using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.UI.Cloud.Login.Views;
using Brireria.UI.Cloud.SliderVerification.Views;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

namespace Brireria.UI.Cloud.Login.ViewModels;

/// <summary>
/// The sign-in form: node, user name, password, code and the agreement box.
/// </summary>
public class CloudLoginViewModel : LifecycleViewModelBase
{
    private CloudLoginWindow? _loginWindow;
    private ServerNode? _selectedNode;
    private string _userName = string.Empty;
    private string _password = string.Empty;
    private string _code = string.Empty;
    private bool _isAgreed;
    private bool _isBusy;

    public CloudLoginViewModel()
    {
        LoginCommand = new DelegateCommand<object>(OnLogin, _ => CanLogin);
        _selectedNode = Nodes.FirstOrDefault();
    }

    public List<ServerNode> Nodes { get; } = CloudSelectNodeViewModel.LoadNodes();

    public ServerNode? SelectedNode
    {
        get => _selectedNode;
        set => SetProperty(ref _selectedNode, value);
    }

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string Code
    {
        get => _code;
        set => SetProperty(ref _code, value);
    }

    public bool IsAgreed
    {
        get => _isAgreed;
        set => SetProperty(ref _isAgreed, value);
    }

    /// <summary>
    /// Can run once a node is chosen, the name and password are filled in and the agreement is
    /// ticked, and no sign-in is running.
    /// </summary>
    public ICommand LoginCommand { get; }

    private bool CanLogin => !_isBusy && IsAgreed && SelectedNode != null
                             && !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrEmpty(Password);

    /// <summary>
    /// The window a successful sign-in closes.
    /// </summary>
    public void SetLoginWindow(CloudLoginWindow window)
    {
        _loginWindow = window;
    }

    /// <summary>
    /// Opens a page of the chosen node's platform site in the browser; fragment is the query and
    /// hash of the page.
    /// </summary>
    public void OpenBrowser(string fragment)
    {
        var host = SelectedNode?.PlatformHost;
        if (string.IsNullOrWhiteSpace(host))
        {
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Cloud_select_server_node_please"), ResultType.Fail, 3);
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(host.TrimEnd('/') + "/?" + fragment) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            NLogHelper.LogError(LogModuleType.Login, "open the platform page failed", e);
        }
    }

    /// <summary>
    /// Signs in through the manager; success closes the window with DialogResult true, failure
    /// leaves the form open with a message.
    /// </summary>
    private async void OnLogin(object parameter)
    {
        if (!CanLogin)
        {
            return;
        }

        _isBusy = true;
        bool success;
        if (string.IsNullOrEmpty(Code))
        {
            // Without a typed code the node's slider check runs first; its captcha answer is the
            // code the sign-in sends, and the window closes once that sign-in succeeds.
            success = SliderVerificationWindow.ShowVerificationWithNode(SelectedNode!.NodeHost ?? string.Empty,
                param => CloudLoginManager.Instance.LoginByPasswordAsync(SelectedNode!, UserName, Password, param.CaptchaVerifyParam)) == true;
        }
        else
        {
            success = await CloudLoginManager.Instance.LoginByPasswordAsync(SelectedNode!, UserName, Password, Code);
        }

        _isBusy = false;
        CommandManager.InvalidateRequerySuggested();
        if (!success)
        {
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Cloud_login_failed"), ResultType.Fail);
            return;
        }

        if (_loginWindow is { IsVisible: true })
        {
            _loginWindow.DialogResult = true;
        }
    }
}
