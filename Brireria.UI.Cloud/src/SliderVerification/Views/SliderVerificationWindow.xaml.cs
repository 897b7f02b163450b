/*
 * Shows a modal window with an embedded WebView2 that loads a remote slider captcha page and
 * relays its result to a host callback. The page runs in its own user data folder and gets a
 * script-injected bridge that forwards its messages to the host. After each navigation the page
 * receives its language and options through a call to its globalEvent function. A captchaVerify
 * message goes to the callback given to ShowVerificationWithNode, and the boolean answer is passed
 * back to a page function named in the message. On success the window closes with DialogResult
 * true; a graphicVerifyComplete message or Mask_MouseDown also closes it.
 */
using Config;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component.UIHelper;
using Brireria.UI.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Cloud.SliderVerification.Views
{
    /// <summary>
    /// SliderVerificationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SliderVerificationWindow : MaskWindow
    {
        private readonly string verifyPath = "graphicVerify/";
        /// <summary>
        /// Sent to the page inverted, as the ff option, by GenerateGlobalEvent.
        /// </summary>
        private readonly bool isCn = true;
        private readonly string baseUrl;
        /// <summary>
        /// Set by each close path so that a later message or callback does not close the window or
        /// set DialogResult a second time.
        /// </summary>
        private bool isclosed = false;
        /// <summary>
        /// True only for the base-URL constructor; when false, no page is loaded and
        /// ReloadVerification does nothing.
        /// </summary>
        private bool useExternalUrl;
        /// <summary>
        /// Set by ShowVerificationWithNode before the dialog is shown; while it is null, every
        /// captchaVerify message counts as a failure.
        /// </summary>
        private VerificationCompletedCallback? verificationCompletedCallback;
        /// <summary>
        /// 页面加载事件
        /// </summary>
        public event EventHandler<string>? PageLoaded;

        public SliderVerificationWindow(bool isCn = true)
        {
            InitializeComponent();
            baseUrl = string.Empty;
            useExternalUrl = false;
            // InitializeWebView is not awaited, so it keeps running after construction; its errors
            // are caught and logged inside it.
            InitializeWebView();
        }

        // 构造函数
        public SliderVerificationWindow(string baseUrl, string verifyPath, bool isCn = true)
        {
            InitializeComponent();
            this.baseUrl = baseUrl;
            this.verifyPath = verifyPath ?? "graphicVerify/";
            useExternalUrl = true;
            this.isCn = isCn;
            InitializeWebView();
        }

        /// <summary>
        /// 使用节点地址创建窗口
        /// </summary>
        /// <param name="nodeHost">节点地址</param>
        /// <param name="verifyPath">验证路径</param>
        public static SliderVerificationWindow CreateWithNode(string nodeHost, string verifyPath = "graphicVerify/", bool isCn = true)
        {
            // 标准化协议：移除旧的协议前缀并添加统一的HTTPS协议
            string protocol = "https"; // 默认使用HTTPS
            if (!string.IsNullOrEmpty(nodeHost))
            {
                // 检查原有协议并标准化
                if (nodeHost.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    protocol = "https";
                }
            }

            // 移除节点地址中的协议前缀
            string cleanHost = nodeHost;
            if (!string.IsNullOrEmpty(nodeHost))
            {
                if (nodeHost.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    cleanHost = nodeHost.Substring(8);
                }
                else if (nodeHost.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    cleanHost = nodeHost.Substring(7);
                }
            }

            // 构建完整的URL
            string baseUrl = $"{protocol}://{cleanHost}/{verifyPath}";
            return new SliderVerificationWindow(baseUrl, verifyPath, isCn);
        }

        private async Task InitializeWebView()
        {
            try
            {

                // Use the shared WebView2 user data folder for configuration consistency
                string webView2DataFolder = CommonFolderHelper.WebView2DataFolder;
                // Keeps the page from signing in with the operating system's primary account.
                var environmentOptions = new CoreWebView2EnvironmentOptions()
                {
                    AllowSingleSignOnUsingOSPrimaryAccount = false
                };
                // Create a specific subfolder for slider verification to avoid conflicts
                string sliderDataFolder = Path.Combine(webView2DataFolder, "SliderVerification");
                // The folder must exist before the environment is created in it; CreateDirectory
                // does nothing when it already exists.
                Directory.CreateDirectory(sliderDataFolder);
                var environment = await CoreWebView2Environment.CreateAsync(options: environmentOptions, userDataFolder: sliderDataFolder);
                // CoreWebView2 is null until this completes, so the handlers and settings below
                // can only be attached after it.
                await SliderWebView.EnsureCoreWebView2Async(environment);

                SliderWebView.DefaultBackgroundColor = System.Drawing.Color.Transparent;

                SliderWebView.CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
                SliderWebView.NavigationCompleted += OnNavigationCompleted;

                // 设置消息处理器
                SliderWebView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
                // Browser or renderer process failures are only logged; the window stays open.
                SliderWebView.CoreWebView2.ProcessFailed += OnWebViewProcessFailed;

                // 配置WebView2设置
                await ConfigureWebView2Settings();

                // 如果使用外部URL，加载验证页面
                if (useExternalUrl && !string.IsNullOrEmpty(baseUrl))
                {
                    // Runs after the settings are configured, so the changed user agent and the
                    // script settings apply to the first load.
                    LoadExternalVerificationPage();
                }
            }
            catch (Exception ex)
            {
                // Any failure during set-up ends here with a log entry and leaves the web view
                // without a page.
                NLogHelper.LogError(LogModuleType.SliderVerification, "InitializeWebView error", ex);
            }
        }

        private async Task ConfigureWebView2Settings()
        {
            var settings = SliderWebView.CoreWebView2.Settings;

            SetUserAgent("handy");
            settings.IsWebMessageEnabled = true;
            settings.IsScriptEnabled = true;

            // Registers a global object on each new document before the page's own scripts run;
            // its postMessage forwards data to chrome.webview.postMessage, which raises
            // WebMessageReceived here.
            SliderWebView.CoreWebView2?.AddScriptToExecuteOnDocumentCreatedAsync(@"
                window.PingBossApp = {
                     postMessage: function(data) {
                    window.chrome.webview.postMessage(data);
                    },
                };
            ");
        }

        private void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
        }

        private void OnWebViewProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Log process failures that might prevent web content from loading
            NLogHelper.LogError(LogModuleType.SliderVerification,
                $"SliderWebView process failed. Kind={e.ProcessFailedKind}, Reason={e.Reason}");
        }

        private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Runs after every navigation, reloads included, so the page receives the current
            // language each time it loads.
            var script = GenerateGlobalEvent();
            SliderWebView.CoreWebView2.ExecuteScriptAsync(script);

            // Polls every 100 ms, 15 times (about 1.5 seconds), to remove the captcha popup's
            // shadow and hide its mask, because the elements may not exist yet when navigation
            // completes.
            string hideMaskScript = @$"
               let executionCount = 0;
const maxExecutions = 15;

const intervalId = setInterval(function() {{
    executionCount++;
    // 获取元素并修改 box-shadow
var element = document.getElementById('aliyunCaptcha-window-popup');
if (element) {{
    element.style.boxShadow = 'none';
}}
    var mask = document.getElementById('aliyunCaptcha-mask');
    if (mask) {{
        mask.style.display = 'none';
        mask.style.visibility = 'hidden';
        console.log(`第 ${{executionCount}}/5 次 - 隐藏成功`);
    }} else {{
        console.log(`第 ${{executionCount}}/5 次 - 元素不存在`);
    }}
    
    // 执行5次后停止
    if (executionCount >= maxExecutions) {{
        clearInterval(intervalId);
        console.log('已完成5次循环，停止执行');
    }}
}}, 100);

            ";
            SliderWebView.CoreWebView2?.ExecuteScriptAsync(hideMaskScript);

            // Swaps the loading placeholder for the web view once navigation ends, whether or not
            // it succeeded.
            LoadingBorder.Visibility = System.Windows.Visibility.Hidden;
            WebviewBorder.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 生成初始化事件脚本
        /// </summary>
        public string GenerateGlobalEvent(decimal scale = 1)
        {
            // The page receives an object with method receiveParams and params holding the
            // lower-cased app language, ff as the inverse of isCn, and scale, which is 1 by
            // default.
            var eventParams = new
            {
                language = CommonAppConfig.AppCurrentLanguage.ToString().ToLower(),
                ff = !isCn,
                scale
            };
            var js = new Dictionary<string, object>
            {
                { "method","receiveParams" },
                {"params",eventParams }
            };
            var jsonStr = iJsonConvert.SerializeObject(js, Formatting.None);

            // The caller runs this text as script, so the page must define a global globalEvent
            // function.
            return $"globalEvent({jsonStr})";
        }
        private async void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Only string messages are handled; a message posted as a JSON object gives null here
            // and is answered with true without being acted on.
            string? webMessage = e.TryGetWebMessageAsString();
            string result = "";
            try
            {
                if (webMessage != null)
                {
                    var captchaData = iJsonConvert.DeserializeObject<CaptchaVerifyRequest>(webMessage);
                    if (captchaData != null)
                    {
                        // Method names are compared exactly; any other method is ignored but still
                        // answered with true.
                        if (captchaData.Method == "captchaVerify")
                        {
                            // OnSliderVerify is async void and is not awaited, so the true reply
                            // below can be posted before the verification callback has finished.
                            OnSliderVerify(captchaData);
                        }
                        else if (captchaData.Method == "graphicVerifyComplete")
                        {
                            if (!isclosed)
                            {
                                // Closing here leaves DialogResult unset, so ShowDialog returns
                                // false.
                                isclosed = true;
                                this.Close();
                            }
                            
                        }

                    }
                }

                result = "true";
                SliderWebView.CoreWebView2.PostWebMessageAsString(result);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.SliderVerification, "OnWebMessageReceived parse error", ex);
                SliderWebView.CoreWebView2.PostWebMessageAsString("false");
            }
        }

        private async void OnSliderVerify(CaptchaVerifyRequest webMessage)
        {
            var callBackName = webMessage.Params?.CallBackName;
            // 处理验证结果
            bool success = false;
            // Success needs both verify data that parses as JSON and a registered callback;
            // otherwise success stays false and the page is told false.
            if (webMessage.Params?.CaptchaVerifyData != null)
            {
                if (verificationCompletedCallback != null)
                {
                    success = await verificationCompletedCallback(webMessage.Params);
                }
            }
            if (callBackName != null && SliderWebView.CoreWebView2 != null)
            {
                string callbackScript = string.Empty;
                // Serializing the name embeds it in the script as a quoted string literal.
                string callBackNameJson = JsonConvert.SerializeObject(callBackName);
                string successJs = success == true ? "true" : "false";
                    // The script walks the dotted name from window, keeping the parent as this,
                    // and calls the function with the result; for the name a.b it calls window.a.b
                    // with this set to window.a and the argument true or false.
                    callbackScript = $"(function(n,v){{var o=window,f=window;n.split('.').forEach(function(k){{o=f;f=f[k];}});return f.call(o,v);}})({callBackNameJson},{successJs})";
                var scriptResult = await SliderWebView.CoreWebView2.ExecuteScriptAsync(callbackScript);
                NLogHelper.LogInfo(LogModuleType.SliderVerification, "return web message result " + scriptResult);
            }

            // Only a successful check closes the window with DialogResult true. On failure the
            // dialog stays open for another try; a window already closed meanwhile is left alone.
            if (success == true && !isclosed)
            {
                isclosed = true;
                DialogResult = true;
                this.Close();
            }
        }


        private void LoadExternalVerificationPage()
        {
            if (SliderWebView.CoreWebView2 != null)
            {
                var url = baseUrl;
                if (!url.StartsWith("http:", StringComparison.OrdinalIgnoreCase) &&
                    !url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://" + url;
                }
                SliderWebView.Source = new Uri(url);
            }
        }

        private void SetUserAgent(string userAgent)
        {
            // 获取当前UserAgent，然后追加新的UserAgent标识
            string currentUserAgent = SliderWebView.CoreWebView2.Settings.UserAgent;
            if (SliderWebView.CoreWebView2 != null)
            {
                SliderWebView.CoreWebView2.Settings.UserAgent = $"{currentUserAgent} {userAgent}";
            }
        }

        protected override void onLoaded(object sender, RoutedEventArgs e)
        {
            // Places the window over the main window at the same size; 1366 by 766 is used when
            // there is no main window.
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = Application.Current.MainWindow?.Left ?? 0;
            this.Top = Application.Current.MainWindow?.Top ?? 0;
            this.Width = Application.Current.MainWindow?.ActualWidth ?? 1366;
            this.Height = Application.Current.MainWindow?.ActualHeight ?? 766;
        }
        /// <summary>
        /// 显示人机验证窗口并处理节点地址
        /// </summary>
        /// <param name="nodeHost">节点地址</param>
        /// <returns>验证结果</returns>
        public static bool? ShowVerificationWithNode(string nodeHost, VerificationCompletedCallback onVerifyCallback, string verifyPath = "graphicVerify/", bool isCn = true, Window? ownerWindow = null)
        {
            var window = CreateWithNode(nodeHost, verifyPath, isCn);
            window.Owner = ownerWindow ?? Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.Manual;

            // The callback must be set before ShowDialog, which blocks until the window closes;
            // the result is true only after a successful verification and false after a mask
            // click, a graphicVerifyComplete message or any other close.
            window.verificationCompletedCallback = onVerifyCallback;

            return window.ShowDialog();
        }

        /// <summary>
        /// 重新加载验证页面
        /// </summary>
        public async Task ReloadVerification()
        {
            // Does nothing for windows made without a base URL. Reloading the page triggers
            // OnNavigationCompleted again; setting Source to the same address would not navigate.
            if (useExternalUrl && !string.IsNullOrEmpty(baseUrl))
            {
                // Before the first navigation Source is null, so the page is loaded fresh instead
                // of reloaded.
                if (SliderWebView.Source != null)
                {
                    SliderWebView.CoreWebView2?.Reload();
                }
                else
                {
                    LoadExternalVerificationPage();
                }
            }
        }

        /// <summary>
        /// 重置验证状态
        /// </summary>
        public void ResetVerification()
        {
            if (SliderWebView.CoreWebView2 != null)
            {
                // Calls the page's resetSlider function without waiting for it; nothing happens
                // before CoreWebView2 is ready.
                SliderWebView.CoreWebView2.ExecuteScriptAsync("resetSlider()");
            }
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        public void SwitchLanguage(string language)
        {
            // 重新加载页面以应用新语言
            ReloadVerification();
        }

        /// <summary>
        /// 遮罩点击事件处理
        /// </summary>
        private void Mask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is set first so that a verification finishing afterwards does not try to
            // close the window again; setting DialogResult on the modal window makes ShowDialog
            // return false.
            isclosed = true;
            DialogResult = false;
            this.Close();
        }
    }
}
