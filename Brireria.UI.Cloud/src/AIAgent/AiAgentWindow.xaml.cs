/*
 * Hosts a web page in an embedded WebView2 control inside a tool window docked to the right edge
 * of the main window, sized and placed from the main window's current height. Loading the window
 * starts browser setup without waiting, builds a start URL and then exchanges JSON request and
 * response messages with the page; each reply reuses the request id and adds a "Response" suffix
 * to the command. The close button and some page commands hide the window for reuse instead of
 * closing it. A shared interaction gate and a cancellation token stop inbound messages and pending
 * work once the window is hidden or cleaned up. Cleanup runs from both Unloaded and Closed, and
 * the lifetime helper reports whether its WebView teardown ran or was skipped as already done.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Config;
using Config.Models;
using Brireria.UI.Cloud.AIAgent.ViewModels;
using Brireria.UI.Cloud.Login;
using Brireria.UI.Cloud.Login.Views;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

namespace Brireria.UI.Cloud.AIAgent
{
    /// <summary>
    /// AiAgentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AiAgentWindow : LifecycleWindow
    {
        /// <summary>
        /// Default page address used as the base of the start URL, unless the view model returns a
        /// server node, whose AiPcHost replaces it.
        /// </summary>
        private const string AiNodePath = "https://ai-host.example";

        /// <summary>
        /// Path of the image sent to the page as edit image data; an empty value means no image is
        /// sent. Each ApplyReferenceContextAsync call replaces it.
        /// </summary>
        private string _sourcePath = string.Empty;

        // 浏览器源尺寸
        private int _sourceWidth;
        /// <summary>
        /// Together with _sourceWidth, this is sent as the w and h query values of the start URL,
        /// and again through setResolution when the window is reused.
        /// </summary>
        private int _sourceHeight;
        /// <summary>
        /// Invoked on addToCanvas with the type and path parsed from the page message; the shown
        /// code always passes true as the third argument. Each ApplyReferenceContextAsync call
        /// replaces it, so passing null there removes the previous callback.
        /// </summary>
        private Action<string, string, bool>? _onAddToCanvasCallback;
        private TipsMessageWindow _tipsMessageWindow = null!;

        // 宽度限制
        private const double MinWidthValue = 340;
        /// <summary>
        /// Only the resize thumbs enforce MaxWidthValue; CalculateWindowSizeAndPosition applies
        /// MinWidthValue but has no upper bound.
        /// </summary>
        private const double MaxWidthValue = 840;

        // 最小高度
        private const double MinHeight = 400;

        /// <summary>
        /// Set to false; restoring and activating the owner is done in OnClosing and HideForReuse.
        /// </summary>
        protected override bool ActivateOwnerOnClosed => false;

        /// <summary>
        /// Cancelled in CleanupWindowResources. Its token is passed to the image builder so that a
        /// conversion in progress stops when the window is torn down, and its state feeds
        /// IsCleanupRequested.
        /// </summary>
        private readonly CancellationTokenSource _lifecycleCts = new();
        /// <summary>
        /// Performs the WebView teardown and skips it on a repeat call; the constructor wires its
        /// loggers so that its messages carry this window's trace tag.
        /// </summary>
        private readonly AiAgentWebViewLifetime _webViewLifetime = new();
        /// <summary>
        /// The hidden-for-reuse state blocks inbound messages and responses, while the
        /// cleanup-requested state blocks nearly every handler.
        /// </summary>
        private readonly AiAgentWebInteractionGate _webInteractionGate = new();
        /// <summary>
        /// The factory creates a preview host window for a given media path; the session closes the
        /// current one on hide and on cleanup.
        /// </summary>
        private readonly AiAgentPicturePreviewSession _picturePreviewSession = new(path => new AiAgentPicturePreviewWindowHost(path));
        private string _programName = string.Empty;//上报使用
        /// <summary>
        /// Absolute start URL, set just before navigation; only its scheme, host and port are
        /// compared with message sources. It stays null until then, so any earlier message is
        /// rejected.
        /// </summary>
        private Uri? _webOrigin;

        /// <summary>
        /// Size and position come from the application's main window before Owner is assigned, so a
        /// missing main window makes CalculateWindowSizeAndPosition throw InvalidOperationException
        /// here.
        /// </summary>
        public AiAgentWindow(int sourceWidth, int sourceHeight, string sourcePath = "", Action<string, string, bool>? onAddToCanvasCallback = null, string? programName = null)
        {
            InitializeComponent();
            _sourcePath = sourcePath ?? "";

            // 浏览器源尺寸
            _sourceWidth = sourceWidth;
            _sourceHeight = sourceHeight;
            _onAddToCanvasCallback = onAddToCanvasCallback; // 保存回调
            _programName = programName ?? string.Empty;
            //主界面第一次加载高度较小，需要重新计算窗口大小
            var (height, width, left, top) = CalculateWindowSizeAndPosition(1080, 990, 540, 0, 30); // 中间模式，仿Python逻辑
            Height = height;
            Width = width;
            Left = left;
            Top = top;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Owner = Application.Current.MainWindow;

            // Lifetime helper messages go to the CloudUI log with this instance's trace tag in
            // front.
            _webViewLifetime.DebugLogger = message => NLogHelper.LogDebug(
                LogModuleType.CloudUI,
                WindowTraceTag + " " + message);
            _webViewLifetime.ErrorLogger = (message, ex) => NLogHelper.LogError(
                LogModuleType.CloudUI,
                WindowTraceTag + " " + message,
                ex);
            // Subscribed in the constructor, unlike CloudUserInfoChanged, which is attached on
            // Loaded; CleanupWindowResources removes both.
            CommonAppConfig.AppLanguageChanged += AppLanguageChanged;
        }

        /// <summary>
        /// True once cleanup has started through either the token or the gate. Handlers check it
        /// after each await because the window can be torn down while they wait.
        /// </summary>
        private bool IsCleanupRequested => _lifecycleCts.IsCancellationRequested
                                           || _webInteractionGate.IsCleanupRequested;

        /// <summary>
        /// Type name plus the instance hash code as 8 hex digits, so log lines from different
        /// window instances can be told apart.
        /// </summary>
        private string WindowTraceTag => $"{nameof(AiAgentWindow)}#{GetHashCode():X8}";

        /// <summary>
        /// Guards both inbound messages and outbound responses, so once the window is hidden for
        /// reuse no response reaches the page. CallerMemberName fills location with the calling
        /// method's name, which appears in the skip log.
        /// </summary>
        private bool CanProcessInboundWebMessage([CallerMemberName] string? location = null)
        {
            if (IsCleanupRequested)
            {
                LogWindowDebug(location ?? nameof(CanProcessInboundWebMessage), "skip because cleanup was already requested.");
                return false;
            }

            if (_webInteractionGate.IsHiddenForReuse)
            {
                LogWindowDebug(location ?? nameof(CanProcessInboundWebMessage), "skip because window is hidden for reuse.");
                return false;
            }

            if (AiWebView?.CoreWebView2 == null)
            {
                LogWindowDebug(location ?? nameof(CanProcessInboundWebMessage), "skip because CoreWebView2 is not ready.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when no page has been loaded yet or when the source is not an absolute
        /// URI. SchemeAndServer covers scheme, host and port, so a message from the same host on
        /// another port is rejected, while path, query and letter case are ignored.
        /// </summary>
        private bool IsFromWebOrigin(string? source)
        {
            if (_webOrigin == null || !Uri.TryCreate(source, UriKind.Absolute, out var sourceUri))
            {
                return false;
            }

            return Uri.Compare(sourceUri, _webOrigin, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void LogWindowDebug(string location, string message)
        {
            NLogHelper.LogDebug(
                LogModuleType.CloudUI,
                $"{WindowTraceTag} {location}: {message}");
        }

        /// <summary>
        /// Hides instead of closing, so the WebView and its page stay alive for ShowForReuse. The
        /// gate is switched first so that messages arriving during the hide are dropped. The call
        /// does nothing once cleanup has been requested.
        /// </summary>
        public void HideForReuse()
        {
            if (IsCleanupRequested)
            {
                LogWindowDebug(nameof(HideForReuse), "skip because cleanup was already requested.");
                return;
            }

            _webInteractionGate.HideForReuse();
            _picturePreviewSession.CloseCurrent();
            Hide();

            LogWindowDebug(nameof(HideForReuse), "window hidden for reuse; inbound WebMessage suppressed.");
            // The owner is restored from minimized and activated so that focus goes back to it.
            if (Owner is { IsLoaded: true } owner)
            {
                if (owner.WindowState == WindowState.Minimized)
                {
                    owner.WindowState = WindowState.Normal;
                }

                owner.Activate();
            }
        }

        /// <summary>
        /// Reopens the gate and recomputes size and position against the main window before showing
        /// and activating. The call does nothing once cleanup has been requested.
        /// </summary>
        public void ShowForReuse()
        {
            if (IsCleanupRequested)
            {
                LogWindowDebug(nameof(ShowForReuse), "skip because cleanup was already requested.");
                return;
            }

            _webInteractionGate.ShowForReuse();
            OnLocationChanged(null, EventArgs.Empty);

            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Show();
            Activate();
            LogWindowDebug(nameof(ShowForReuse), "window shown for reuse.");
        }

        /// <summary>
        /// Runs from both Unloaded and Closed. The gate and token are set first so that handlers
        /// and awaits still in flight see IsCleanupRequested and stop. The event subscriptions are
        /// then removed, so the config and main window events no longer call into this window, and
        /// the lifetime helper tears down the WebView.
        /// </summary>
        private void CleanupWindowResources()
        {
            LogWindowDebug(nameof(CleanupWindowResources), "begin cleanup.");
            _webInteractionGate.RequestCleanup();
            _picturePreviewSession.CloseCurrent();
            _lifecycleCts.Cancel();
            CommonAppConfig.AppLanguageChanged -= AppLanguageChanged;
            CommonAppConfig.CloudUserInfoChanged -= CloudUserInfoChanged;
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.LocationChanged -= OnLocationChanged;
                Application.Current.MainWindow.SizeChanged -= OnSizeChanged;
            }

            _tipsMessageWindow = null!; // 关闭窗口时释放对象
            // The two local functions are passed as callbacks, so the helper controls when handler
            // detachment happens relative to stopping and disposing the control.
            var cleanupExecuted = _webViewLifetime.TryCleanup(
                new WebView2Handle(AiWebView),
                DetachWebView2NavigationHandlers,
                DetachWebView2CoreHandlers);
            LogWindowDebug(
                nameof(CleanupWindowResources),
                cleanupExecuted ? "WebView cleanup executed." : "WebView cleanup skipped because it already ran.");

            void DetachWebView2NavigationHandlers()
            {
                AiWebView.NavigationStarting -= AiWebView_NavigationStarting;
                AiWebView.NavigationCompleted -= AiWebView_NavigationCompleted;
            }

            // CoreWebView2 stays null if initialisation never finished, and in that case its
            // handlers were never attached.
            void DetachWebView2CoreHandlers()
            {
                if (AiWebView.CoreWebView2 != null)
                {
                    AiWebView.CoreWebView2.WebMessageReceived -= OnWebMessageReceived;
                    AiWebView.CoreWebView2.ProcessFailed -= AiWebView_ProcessFailed;
                }
            }
        }

        /// <summary>
        /// 应用复用窗口的入口上下文：分辨率 + 带温拖图片）
        /// 当 <paramref name="sourcePath"/> 为空时，仍会下发预览导航命令，
        /// 用于从保存按钮入口强制回到「编辑预览」界面（如带温拖图/编辑后保存）。
        /// </summary>
        public async Task ApplyReferenceContextAsync(int sourceWidth, int sourceHeight, string sourcePath, Action<string, string, bool>? onAddToCanvasCallback = null, string? programName = null)
        {
            // The fields are stored before the readiness check, so if the WebView is still
            // initialising, the start URL and the NavigationCompleted image push still pick up the
            // new values. With an empty sourcePath, only setResolution reaches the page.
            _sourceWidth = sourceWidth;
            _sourceHeight = sourceHeight;
            _sourcePath = sourcePath ?? "";
            _onAddToCanvasCallback = onAddToCanvasCallback;
            _programName = programName ?? string.Empty;

            if (IsCleanupRequested || AiWebView?.CoreWebView2 == null)
            {
                LogWindowDebug(nameof(ApplyReferenceContextAsync), $"skip because cleanupRequested={IsCleanupRequested}, coreWebView2Ready={AiWebView?.CoreWebView2 != null}.");
                return;
            }

            // Invariant formatting keeps the numbers culture-neutral inside the script text, for
            // example setResolution(1920,1080).
            await AiWebView.ExecuteScriptAsync(FormattableString.Invariant($"setResolution({_sourceWidth},{_sourceHeight})"));

            // 上一次窗口结束在「编辑预览」步骤：强制重新加载编辑图，
            // 保证在保存按钮入口打开时仍然显示带温拖图而不会落到主界面。
            await ApplyEditImageFromCurrentSourceAsync();
        }

        /// <summary>
        /// Pushes the current language tag to the page; the script call is started without being
        /// awaited.
        /// </summary>
        private void AppLanguageChanged(object? sender, LanguageType e)
        {

            if (IsCleanupRequested || AiWebView?.CoreWebView2 == null)
            {
                LogWindowDebug(nameof(AppLanguageChanged), $"skip because cleanupRequested={IsCleanupRequested}, coreWebView2Ready={AiWebView?.CoreWebView2 != null}.");
                return;
            }

            AiWebView.ExecuteScriptAsync("setLanguage('" + LanguageHelper.GetCurrentCloudLanguageTag() + "')");
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, so both the event's button state and the
            // live mouse state are checked.
            if (e.ButtonState != MouseButtonState.Pressed || Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            e.Handled = true;

            // A double click only restores the normal state. While maximized or minimized, a
            // single press also restores first, and dragging starts on the next press.
            if (e.ClickCount == 2)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                try
                {
                    if (WindowState != WindowState.Normal)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                    {
                        DragMove();
                    }
                }
                catch (Exception exception)
                {
                    NLogHelper.LogError(LogModuleType.CloudUI, "Header Border Drag move error ", exception);
                }
            }
        }

        private void HeaderBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            DragTipsPanel.Opacity = 1;
        }

        private void HeaderBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            DragTipsPanel.Opacity = 0;
        }

        /// <summary>
        /// Example: at Width 400 a drag of -50 gives 450 and widthChange -50, so Left moves 50 to
        /// the left and the right edge stays put. At Width 350 a drag of +30 clamps 320 up to 340,
        /// so Left moves only 10.
        /// </summary>
        private void LeftResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // 1. 计算新的宽度（初始宽度 - 拖拽反向距离，因为左边拖拽是"缩小"）
            double newWidth = Width - e.HorizontalChange;

            // 2. 限制宽度范围
            newWidth = Math.Clamp(newWidth, MinWidthValue, MaxWidthValue);

            // 3. 计算宽度变化量
            var widthChange = Width - newWidth;

            // 4. 应用新宽度
            Width = newWidth;

            // 5. 核心：设置窗口左边界（向右偏移宽度变化量）
            Left += widthChange;
        }

        /// <summary>
        /// The left edge stays fixed and only Width changes; for example, 800 plus a drag of 100
        /// clamps to 840.
        /// </summary>
        private void RightResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // 1. 计算新宽度（右侧拖动是正值，直接加）
            double newWidth = Width + e.HorizontalChange;
            // 2. 限制宽度范围
            newWidth = Math.Clamp(newWidth, MinWidthValue, MaxWidthValue);
            // 3. 应用新宽度（右侧拖动不影响 Left）
            Width = newWidth;
        }


        private void ResizeThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so MouseLeave must clear it.
            Mouse.OverrideCursor = Cursors.SizeWE; // 鼠标进入时变为左右箭头
        }

        private void ResizeThumb_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null; // 鼠标离开时恢复默认指针
        }

        /// <summary>
        /// WebView initialisation starts without being awaited, and InitializeWebView2Async handles
        /// its own errors.
        /// </summary>
        protected override void OnWindow_Loaded(object sender, RoutedEventArgs e)
        {
            base.OnWindow_Loaded(sender, e);
            NLogHelper.LogDebug(
                LogModuleType.SysDialog,
                $"[UI DIALOG] WindowLoaded: {WindowTraceTag} activateOwnerOnClosed={ActivateOwnerOnClosed}");


            InitializeWebView2Async();

            if (Application.Current.MainWindow != null)
            {
                // Removing each handler before adding it keeps at most one subscription if Loaded
                // runs again.
                Application.Current.MainWindow.LocationChanged -= OnLocationChanged;
                Application.Current.MainWindow.LocationChanged += OnLocationChanged;
                Application.Current.MainWindow.SizeChanged -= OnSizeChanged;
                Application.Current.MainWindow.SizeChanged += OnSizeChanged;

                // Places the window against the main window right away, without waiting for a main
                // window move.
                OnLocationChanged(sender, e);
            }

            CommonAppConfig.CloudUserInfoChanged -= CloudUserInfoChanged;
            CommonAppConfig.CloudUserInfoChanged += CloudUserInfoChanged;
        }

        protected override void OnWindow_UnLoaded(object sender, RoutedEventArgs e)
        {
            CleanupWindowResources();
            base.OnWindow_UnLoaded(sender, e);
        }

        /// <summary>
        /// The owner is restored and activated before this window goes away, so focus returns to
        /// the main window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            NLogHelper.LogDebug(
                LogModuleType.SysDialog,
                "[UI DIALOG] WindowClosing start: " + WindowTraceTag);
            if (Owner is { IsLoaded: true } owner)
            {
                if (owner.WindowState == WindowState.Minimized)
                {
                    owner.WindowState = WindowState.Normal;
                }

                owner.Activate();
            }

            NLogHelper.LogDebug(
                LogModuleType.SysDialog,
                "[UI DIALOG] WindowClosing end: " + WindowTraceTag);
            base.OnClosing(e);
        }

        /// <summary>
        /// A normal close reaches cleanup from both Unloaded and here; the lifetime helper skips
        /// the second WebView teardown.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CleanupWindowResources();
            base.OnClosed(e);
        }

        /// <summary>
        /// An invalid token closes the window fully, which runs cleanup, instead of hiding it for
        /// reuse.
        /// </summary>
        private void CloudUserInfoChanged(object? sender, CloudUserInfo e)
        {
            if (!e.IsUserTokenValid)
            {
                Close();
            }
        }

        /// <summary>
        /// A main window resize runs the same layout calculation as a move.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnLocationChanged(sender, e);
        }

        /// <summary>
        /// This also recomputes the size, so any width set with the resize thumbs is replaced by
        /// the computed width whenever the main window moves or resizes. The subscription stays
        /// while the window is hidden.
        /// </summary>
        private void OnLocationChanged(object? sender, EventArgs? e)
        {
            var (height, width, left, top) = CalculateWindowSizeAndPosition(1080, 990, 540, 0, 30); // 中间模式，仿Python逻辑
            Height = height;
            Width = width;
            Left = left;
            Top = top;
            WindowStartupLocation = WindowStartupLocation.Manual;
        }


        /// <summary>
        /// Each await is followed by an IsCleanupRequested check. Handlers are attached before
        /// Source is set, so the page's first messages and its NavigationCompleted event are
        /// caught. The node lookup can replace the default base address.
        /// </summary>
        private async Task InitializeWebView2Async()
        {
            try
            {
                if (IsCleanupRequested)
                {
                    LogWindowDebug(nameof(InitializeWebView2Async), "skip before environment creation because cleanup was already requested.");
                    return;
                }

                var environment = await AiAgentWebViewEnvironmentProvider.GetOrCreateAsync();
                if (IsCleanupRequested)
                {
                    LogWindowDebug(nameof(InitializeWebView2Async), "skip after environment creation because cleanup was requested.");
                    return;
                }

                await AiWebView.EnsureCoreWebView2Async(environment);
                if (IsCleanupRequested || AiWebView.CoreWebView2 == null)
                {
                    LogWindowDebug(nameof(InitializeWebView2Async), $"skip after EnsureCoreWebView2Async because cleanupRequested={IsCleanupRequested}, coreWebView2Ready={AiWebView.CoreWebView2 != null}.");
                    return;
                }
                // 设置虚拟域名映射到本地文件夹
                AiWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "local.content",
                    CommonFolderHelper.AiMediaFolder,
                    CoreWebView2HostResourceAccessKind.Allow);

                AiWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                // The marker is appended only if it is not already present, so it appears at most
                // once in the user agent.
                var customUA = AiWebView.CoreWebView2.Settings.UserAgent;
                if (!customUA.Contains("brireria-pc"))
                {
                    customUA += " brireria-pc";
                }

                AiWebView.CoreWebView2.Settings.UserAgent = customUA;

                // The background is white while loading; NavigationCompleted switches it to
                // transparent.
                AiWebView.DefaultBackgroundColor = System.Drawing.Color.White;

                AiWebView.NavigationStarting += AiWebView_NavigationStarting;
                AiWebView.NavigationCompleted += AiWebView_NavigationCompleted;
                // 添加JavaScript事件监听
                AiWebView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
                AiWebView.CoreWebView2.ProcessFailed += AiWebView_ProcessFailed;

                // 加载内容
                var nodeHost = CommonAppConfig.CloudUserInfo?.NodeHost;
                var lang = LanguageHelper.GetCurrentCloudLanguageTag();
                var w = _sourceWidth;
                var h = _sourceHeight;
                // The start URL always carries an empty imgPath; the image goes to the page after
                // navigation through setEditImageData.
                var imgPath = string.Empty; // 默认空

                var nodePath = AiNodePath;
                // The node is queried only when DataContext is an AiAgentViewModel; a null node
                // keeps AiNodePath.
                if (DataContext is AiAgentViewModel aiAgentViewModel)
                {
                    var serverNode = await aiAgentViewModel.GetCurrentNode();
                    if (IsCleanupRequested)
                    {
                        LogWindowDebug(nameof(InitializeWebView2Async), "skip after GetCurrentNode because cleanup was requested.");
                        return;
                    }

                    if (serverNode != null)
                        nodePath = serverNode.AiPcHost;
                }

                if (IsCleanupRequested)
                {
                    LogWindowDebug(nameof(InitializeWebView2Async), "skip before setting Source because cleanup was requested.");
                    return;
                }

                var timeZone = DateTimeHelper.GetCurrentIanaTimeZoneId();
                var url =
                    $"{nodePath}?w={w}&h={h}&lang={lang}&imgPath={imgPath}&timezone={timeZone}&version={CommonAppConfig.VersionName}&versionCode={CommonAppConfig.VersionCode}";
                var sourceUri = new Uri(url);
                // Set before Source, so the origin check accepts messages from the page as soon as
                // it loads.
                _webOrigin = sourceUri;
                AiWebView.Source = sourceUri;
            }
            catch (OperationCanceledException exception)
            {
                LogWindowDebug(nameof(InitializeWebView2Async), "caught OperationCanceledException: " + exception.Message);
            }
            catch (Exception ex)
            {
                // Errors caused by the window being torn down during initialisation are only
                // logged; any other error is logged and closes the window.
                if (IsCleanupRequested)
                {
                    LogWindowDebug(nameof(InitializeWebView2Async), "ignore exception because cleanup was already requested: " + ex.Message);
                    return;
                }

                NLogHelper.LogError(LogModuleType.CloudUI, "InitializeWebView2Async error", ex);
                Close();
                return;
            }
        }

        // 处理来自JS的消息
        private async void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // Checks run in order: gate, origin, parse, view model. Any failure drops the message,
            // and the page receives no reply for it.
            if (!CanProcessInboundWebMessage())
            {
                return;
            }

            if (!IsFromWebOrigin(args.Source))
            {
                LogWindowDebug(nameof(OnWebMessageReceived), "skip because message source does not match the loaded page origin: " + args.Source);
                return;
            }

            var webMessage = iJsonConvert.DeserializeObject<WebMessage>(args.TryGetWebMessageAsString());
            if (webMessage == null)
            {
                NLogHelper.LogInfo(LogModuleType.CloudUI, "OnWebMessageReceived parse fail");
                return;
            }

            if (DataContext is not AiAgentViewModel aiAgentViewModel)
            {
                LogWindowDebug(nameof(OnWebMessageReceived), "skip because DataContext is not AiAgentViewModel.");
                return;
            }

            NLogHelper.LogDebug(LogModuleType.CloudUI, "OnWebMessageReceived " + webMessage.Command + " " + webMessage.RequestId);
            // A command not listed gets no reply, and logEvent never gets one.
            switch (webMessage.Command)
            {
                // The reply is sent before HideForReuse, because once the gate is hidden
                // ResponseToWeb skips posting.
                case "closeWindow":
                    ResponseToWeb(webMessage, true);
                    HideForReuse();
                    break;
                case "getToken":
                    // An empty string is returned, still marked successful, when there is no user
                    // or no token.
                    var token = CommonAppConfig.CloudUserInfo?.UserToken?.AccessToken ?? "";
                    ResponseToWeb(webMessage, true, token);
                    break;

                case "addToCanvas":
                    // The page is answered before the body is parsed, so a body that does not
                    // parse still got a success reply but invokes no callback and leaves the
                    // window shown.
                    ResponseToWeb(webMessage, true);
                    // 埋点：加入画布
                    TrackAddToCanvas();
                    var data = iJsonConvert.DeserializeObject<AddToCanvasBody>(webMessage.Data);
                    if (data == null) return;
                    _onAddToCanvasCallback?.Invoke(data.Type, data.Path, true);
                    HideForReuse();
                    break;
                case "previewMedia":
                    ResponseToWeb(webMessage, true);
                    var previewMedia = iJsonConvert.DeserializeObject<AddToCanvasBody>(webMessage.Data);
                    // The preview opens at Background priority after the handler returns, so the
                    // reply to the page is not held up; a null path becomes an empty string.
                    Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            _picturePreviewSession.ShowOrUpdate(previewMedia?.Path ?? string.Empty);
                        }
                        catch (Exception e)
                        {
                            NLogHelper.LogError(LogModuleType.CloudUI, "Open or update PicturePreviewWindows error", e);
                        }
                    }, DispatcherPriority.Background);
                    break;

                case "tokenExpired":
                    ResponseToWeb(webMessage, true);
                    // Ends the login session and closes instead of hiding, which runs the full
                    // cleanup.
                    CloudLoginManager.Instance.Logout();
                    Close();
                    break;

                case "noPermission":
                    ResponseToWeb(webMessage, true);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Cloud_user_not_permission"), ResultType.Warning);
                    Close();
                    break;
                case "updateBalance":
                    aiAgentViewModel.UpdateUserBalance();
                    ResponseToWeb(webMessage, true);
                    break;

                case "closeIcon":
                    // CanBack is true only when the data is exactly "fold"; any other value,
                    // including null, sets it to false.
                    aiAgentViewModel.CanBack = webMessage.Data == "fold";
                    ResponseToWeb(webMessage, true);
                    break;
                case "versionCodeRequired":
                    aiAgentViewModel.OnNeedUpgradeVersion(this);
                    ResponseToWeb(webMessage, true);
                    break;
                case "reportEvent":
                    // The event is reported together with the stored program name.
                    aiAgentViewModel.OnReportEvent(webMessage?.Data, _programName);
                    ResponseToWeb(webMessage, true);
                    break;
                case "logEvent":
                    try
                    {
                        NLogHelper.LogDebug(LogModuleType.CloudUI, "webLogEvent:" + webMessage.Data);
                    }
                    catch (Exception e)
                    {
                        NLogHelper.LogError(LogModuleType.CloudUI, "webLogEvent error", e);
                    }

                    break;
            }
        }

        // 从C#发送消息到JS
        private void ResponseToWeb(WebMessage requestMsg, bool success, string resultData = null)
        {
            // Uses the same gate as inbound messages, so nothing is posted after hide or cleanup,
            // or before CoreWebView2 exists.
            if (!CanProcessInboundWebMessage())
            {
                LogWindowDebug(nameof(ResponseToWeb), $"skip response for requestCommand={requestMsg?.Command ?? "unknown"}.");
                return;
            }

            // Example: a getToken request with RequestId abc is answered with Command
            // getTokenResponse, RequestId abc and the token as Data; a missing request id is sent
            // as "unknown".
            var responseMsg = new WebResponseMessage
            {
                Command = requestMsg?.Command + "Response",
                RequestId = requestMsg?.RequestId ?? "unknown",
                Data = resultData ?? "",
                IsSuccess = success
            };

            var jsonString = iJsonConvert.SerializeObject(responseMsg);
            AiWebView.CoreWebView2.PostWebMessageAsString(jsonString);
            NLogHelper.LogDebug(LogModuleType.CloudUI, "ResponseToWeb " + responseMsg.Command + " " + responseMsg.RequestId);
        }

        private void AiWebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Only logs the start of each navigation, unless cleanup has been requested.
            if (IsCleanupRequested)
            {
                LogWindowDebug(nameof(AiWebView_NavigationStarting), "skip because cleanup was already requested.");
                return;
            }

            NLogHelper.LogInfo(LogModuleType.CloudUI, "AiWebView_NavigationStarting----------------------");
        }

        private void AiWebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // This fires after every navigation, including reloads, so the edit image is pushed
            // again each time. The image push is started without being awaited.
            if (IsCleanupRequested)
            {
                LogWindowDebug(nameof(AiWebView_NavigationCompleted), "skip because cleanup was already requested.");
                return;
            }

            AiWebView.DefaultBackgroundColor = System.Drawing.Color.Transparent;
            NLogHelper.LogInfo(LogModuleType.CloudUI, "AiWebView_NavigationCompleted-----------end-----------");
            SetImageDataAsync();
        }

        private void AiWebView_ProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Only logs the failure kind and reason; this handler neither closes nor reloads the
            // window.
            NLogHelper.LogError(LogModuleType.CloudUI,
                $"AiWebView process failed. Kind={e.ProcessFailedKind}, Reason={e.Reason}");
        }


        /// <summary>
        /// Gives the navigation handler its own entry point to the shared image push.
        /// </summary>
        private async Task SetImageDataAsync()
        {
            await ApplyEditImageFromCurrentSourceAsync();
        }

        /// <summary>
        /// 使用当前的 <see cref="_sourcePath"/> 下发编辑图（setEditImageData）。
        /// </summary>
        private async Task ApplyEditImageFromCurrentSourceAsync()
        {
            if (IsCleanupRequested || AiWebView?.CoreWebView2 == null)
            {
                LogWindowDebug(nameof(ApplyEditImageFromCurrentSourceAsync), $"skip because cleanupRequested={IsCleanupRequested}, coreWebView2Ready={AiWebView?.CoreWebView2 != null}.");
                return;
            }

            // Nothing is sent when the path is empty or the file does not exist, so the page keeps
            // whatever it already shows.
            if (!string.IsNullOrEmpty(_sourcePath) && FileHelper.IsExistFile(_sourcePath))
            {
                // The lifecycle token lets closing the window cancel a conversion in progress.
                var conversion = await AiAgentEditImageDataBuilder.BuildAsync(_sourcePath, _lifecycleCts.Token);
                // Only TooSmall shows a warning to the user; any other non-success status is just
                // logged.
                if (conversion.Status == AiAgentEditImageDataStatus.TooSmall)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Ai_picture_spec_over"), ResultType.Warning);
                    return;
                }

                if (conversion.Status != AiAgentEditImageDataStatus.Success)
                {
                    LogWindowDebug(nameof(ApplyEditImageFromCurrentSourceAsync), $"skip because image data was not available. sourcePath={_sourcePath}, status={conversion.Status}.");
                    return;
                }

                // Checked again because the window may have been cleaned up during the conversion.
                if (IsCleanupRequested || AiWebView.CoreWebView2 == null)
                {
                    LogWindowDebug(nameof(ApplyEditImageFromCurrentSourceAsync), $"skip after image conversion because cleanupRequested={IsCleanupRequested}, coreWebView2Ready={AiWebView.CoreWebView2 != null}.");
                    return;
                }

                await AiWebView.ExecuteScriptAsync($"setEditImageData('{conversion.ImageData}')");
            }
        }


        /// <summary>
        /// 计算当前窗口尺寸和主窗口坐标的工具函数
        /// </summary>
        /// <param name="currentWindowBaseHeight">当前窗口基础高度（缩放前）</param>
        /// <param name="currentWindowBaseWidth">当前窗口基础宽度（缩放前）</param>
        /// <param name="mainWindowBaseHeight">主窗口基础高度（缩放前）</param>
        /// <param name="rightMargin">主窗口右侧间距（像素）</param>
        /// <param name="topMargin">主窗口顶部偏移（像素）</param>
        /// <param name="centerVertically">是否垂直居中</param>
        /// <returns>(height, width, left, top) - 计算后的窗口属性</returns>
        private static (double height, double width, double left, double top) CalculateWindowSizeAndPosition(double mainWindowBaseHeight = 1080, double currentWindowBaseHeight = 990, double currentWindowBaseWidth = 540,
            int rightMargin = 0,
            int topMargin = 30,
            bool centerVertically = true)
        {
            // 获取主窗口当前属性
            if (Application.Current?.MainWindow == null)
                throw new InvalidOperationException("主窗口未初始化");

            // Scales the base size by the ratio of the main window's height and docks the result
            // at its right edge. Example with the constructor's values: a main window ActualHeight
            // of 720 gives scale 0.667, height 660 and width 360. A main window width of 1280 at
            // Left 100 and Top 50 then gives Left 100+1280-360 = 1020 and Top 50+(720-660)/2+30 =
            // 110.
            var mainWindow = Application.Current.MainWindow;
            var mainWindowActualHeight = mainWindow.ActualHeight;
            var mainWindowActualWidth = mainWindow.ActualWidth;
            var mainWindowLeft = mainWindow.Left;
            var mainWindowTop = mainWindow.Top;

            // 步骤1：计算主窗口缩放比例（基于基础高度）
            var scale = mainWindowActualHeight / mainWindowBaseHeight;

            // 步骤2：计算当前窗口实际高度（缩放后）
            var currentWindowActualHeight = currentWindowBaseHeight * scale;
            // At a main window height of 540 the scale is 0.5, which gives height 495 and width
            // 270; the next step raises the width to MinWidthValue 340, while the height has no
            // lower limit.
            var currentWindowActualWidth = currentWindowBaseWidth * scale;

            // 限制最小宽度
            currentWindowActualWidth = Math.Max(currentWindowBaseWidth * scale, MinWidthValue);

            // 步骤3：计算当前窗口的left（主窗口宽度 - 当前窗口宽度 - 右侧间距）
            var currentWindowLeft = mainWindowActualWidth - currentWindowActualWidth - rightMargin;

            // 步骤4：计算当前窗口的top（垂直居中 or 0）
            double currentWindowTop;
            // In the shown calls centerVertically keeps its default of true.
            if (centerVertically)
            {
                // 垂直居中：主窗口中心 - 当前窗口高度/2
                currentWindowTop = ((mainWindowActualHeight - currentWindowActualHeight) / 2);
            }
            else
            {
                currentWindowTop = 0;
            }

            // 绝对坐标转换（加上主窗口原点）
            currentWindowLeft += mainWindowLeft;
            // topMargin is added after centring, so with the constructor's values the window sits
            // 30 below the centred position.
            currentWindowTop += mainWindowTop + topMargin;

            return (currentWindowActualHeight, currentWindowActualWidth, currentWindowLeft, currentWindowTop);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            NLogHelper.LogDebug(
                LogModuleType.SysDialog,
                $"[UI DIALOG] ShowDialog start: {nameof(AiAgentCloseTipsWindow)}");
            // Only an explicit true from the dialog hides the window; false or null leaves it
            // open. The confirmed path hides for reuse rather than closing.
            var result = AiAgentCloseTipsWindow.ShowDialog(this);
            NLogHelper.LogDebug(
                LogModuleType.SysDialog,
                $"[UI DIALOG] ShowDialog end: {nameof(AiAgentCloseTipsWindow)} result={result}");
            if (result != true)
            {
                return;
            }

            try
            {
                NLogHelper.LogDebug(
                    LogModuleType.SysDialog,
                    $"[UI DIALOG] ConfirmCallback start: {nameof(AiAgentCloseTipsWindow)} action=HideAiAgentWindow");
                HideForReuse();
                NLogHelper.LogDebug(
                    LogModuleType.SysDialog,
                    $"[UI DIALOG] ConfirmCallback end: {nameof(AiAgentCloseTipsWindow)} action=HideAiAgentWindow");
            }
            catch (Exception exception)
            {
                NLogHelper.LogError(LogModuleType.CloudUI, "Close AiAgentWindow error", exception);
            }
        }

        private void ButtonFold_OnClick(object sender, RoutedEventArgs e)
        {
            // The fold button hands the action to the page's handleClickClose function; the script
            // call is started without being awaited.
            if (IsCleanupRequested || AiWebView?.CoreWebView2 == null)
            {
                LogWindowDebug(nameof(ButtonFold_OnClick), $"skip because cleanupRequested={IsCleanupRequested}, coreWebView2Ready={AiWebView?.CoreWebView2 != null}.");
                return;
            }

            var script = "handleClickClose();";
            AiWebView.ExecuteScriptAsync(script);
        }

        private void DragTipsPanel_OnMouseLeftButtonDown(object sender, RoutedEventArgs routedEventArgs)
        {
            // Records the tracking event first, then opens the points detail dialog modally.
            TrackViewCreditDetails();
            new PointsDetailView().ShowDialog();
        }

        /// <summary>
        /// 上报点击查看积分明细埋点
        /// </summary>
        private void TrackViewCreditDetails()
        {
            // The property factory is a lambda that reads _programName when it is called, so it
            // sees the field's value at that time.
            TrackingPointManager.Instance.TrackAiCreationAsync("查看积分明细", () =>
                AiCreationTrackingHelper.TryCreateProperties(_programName));
        }

        /// <summary>
        /// 上报加入画布埋点
        /// </summary>
        private void TrackAddToCanvas()
        {
            TrackingPointManager.Instance.TrackAiCreationAsync("加入画布", () =>
                AiCreationTrackingHelper.TryCreateProperties(_programName));
        }

        /// <summary>
        /// Adapts the WPF WebView2 control to the lifetime helper's handle interface; with a null
        /// control, Stop and Dispose do nothing and IsInitialized is false.
        /// </summary>
        private sealed class WebView2Handle : IAiAgentWebViewHandle
        {
            private readonly Microsoft.Web.WebView2.Wpf.WebView2? _webView;

            public WebView2Handle(Microsoft.Web.WebView2.Wpf.WebView2? webView)
            {
                _webView = webView;
            }

            /// <summary>
            /// True only once CoreWebView2 has been created.
            /// </summary>
            public bool IsInitialized => _webView?.CoreWebView2 != null;

            public void Stop()
            {
                _webView?.Stop();
            }

            public void ClearSource()
            {
            }

            public void Dispose()
            {
                // Disposes the wrapped WPF control itself.
                _webView?.Dispose();
            }
        }
    }
}
