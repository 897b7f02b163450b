using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Config;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// One WebView2 environment shared by every AI window, over the AiAgent subfolder of the WebView2
/// data folder. A failed creation is tried again on the next call.
/// </summary>
internal static class AiAgentWebViewEnvironmentProvider
{
    private static Task<CoreWebView2Environment>? _environment;

    public static Task<CoreWebView2Environment> GetOrCreateAsync()
    {
        if (_environment is { IsFaulted: true } or { IsCanceled: true })
        {
            _environment = null;
        }

        return _environment ??= CoreWebView2Environment.CreateAsync(
            userDataFolder: Path.Combine(CommonFolderHelper.WebView2DataFolder, "AiAgent"),
            options: new CoreWebView2EnvironmentOptions { AllowSingleSignOnUsingOSPrimaryAccount = false });
    }
}
