/*
 * Keeps the bindable state of a slider check dialog: language, status text, verified flag, loading
 * flag and the token returned by the check. Each setter stores only a changed value and raises
 * PropertyChanged with its own name, and CurrentLanguage also raises OnLanguageChanged. The
 * refresh and close commands do not touch the page themselves; they raise OnRefreshRequested and
 * OnCloseRequested for a view to act on. RaiseVerificationCompleted records the outcome before
 * notifying OnVerificationCompleted, and status texts come from application resources with
 * built-in fallbacks.
 */
using Brireria.UI.Common.Component.Controls;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Cloud.SliderVerification.ViewModels
{
    /// <summary>
    /// 滑块验证ViewModel
    /// </summary>
    public class SliderVerificationViewModel : INotifyPropertyChanged
    {

        private string _currentLanguage;
        /// <summary>
        /// 当前语言
        /// </summary>
        public string CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // An equal value returns early, so setting the same language again raises neither
                // PropertyChanged nor OnLanguageChanged.
                if (_currentLanguage != value)
                {
                    _currentLanguage = value;
                    OnPropertyChanged();
                    OnLanguageChanged?.Invoke(this, value);
                }
            }
        }
        private string _statusMessage;
        /// <summary>
        /// 状态消息
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged();
                }
            }
        }
        private bool _isVerified;
        /// <summary>
        /// 是否已验证
        /// </summary>
        public bool IsVerified
        {
            get => _isVerified;
            set
            {
                if (_isVerified != value)
                {
                    _isVerified = value;
                    OnPropertyChanged();
                }
            }
        }
        private bool _isLoading;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _captchaToken;
        /// <summary>
        /// 验证令牌
        /// </summary>
        public string CaptchaToken
        {
            get => _captchaToken;
            set
            {
                if (_captchaToken != value)
                {
                    _captchaToken = value;
                    OnPropertyChanged();
                }
            }
        }



        #region Commands
        private readonly ICommand _refreshCommand;
        private readonly ICommand _closeCommand;

        public ICommand RefreshCommand => _refreshCommand;
        public ICommand CloseCommand => _closeCommand;
        #endregion

        #region Events
        public event EventHandler<string>? OnLanguageChanged;
        public event EventHandler<SliderVerificationResult>? OnVerificationCompleted;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public SliderVerificationViewModel(string language = "zh-CN")
        {
            // Backing fields are set directly, so no change events fire during construction; the
            // model starts loading, unverified and with no token.
            _currentLanguage = language;
            _statusMessage = GetDefaultStatusMessage();
            _isVerified = false;
            _isLoading = true;
            _captchaToken = string.Empty;

            // 初始化命令
            _refreshCommand = new RelayCommand(ExecuteRefresh);
            _closeCommand = new RelayCommand(ExecuteClose);
        }


        private string GetDefaultStatusMessage()
        {
            // Looks up the key in application resources and uses the built-in Chinese prompt when
            // the lookup gives null; the CurrentLanguage value is not consulted here.
            return Application.Current.FindResource("SliderVerificationReady")?.ToString() ?? "请拖动滑块完成验证";
        }

        #region Command Handlers
        private void ExecuteRefresh(object obj)
        {
            // Clears the previous result before asking the view to reload, so bindings show a
            // loading, unverified state with no token until a new result arrives.
            IsLoading = true;
            IsVerified = false;
            CaptchaToken = string.Empty;
            StatusMessage = Application.Current.FindResource("SliderVerificationRefreshing")?.ToString() ?? "正在刷新...";
            // 这里通知View刷新验证码
            OnRefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ExecuteClose(object obj)
        {
            OnCloseRequested?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// 刷新请求事件
        /// </summary>
        public event EventHandler? OnRefreshRequested;

        /// <summary>
        /// 关闭请求事件
        /// </summary>
        public event EventHandler? OnCloseRequested;
        #endregion

        #region Public Methods
        /// <summary>
        /// 触发验证完成事件
        /// </summary>
        public void RaiseVerificationCompleted(bool success, string token, string message)
        {
            // State is updated first so that handlers of OnVerificationCompleted already see the
            // new IsVerified and CaptchaToken; the result's Timestamp is the time this method
            // runs.
            IsVerified = success;
            CaptchaToken = token;
            OnVerificationCompleted?.Invoke(this, new SliderVerificationResult
            {
                Success = success,
                Token = token,
                Message = message
            });
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        public void SwitchLanguage(string language)
        {
            // A call with the current language does nothing; otherwise the setter raises its
            // events and the status text is reset to the default prompt.
            if (CurrentLanguage != language)
            {
                CurrentLanguage = language;
                StatusMessage = GetDefaultStatusMessage();
            }
        }

        /// <summary>
        /// 设置加载状态
        /// </summary>
        public void SetLoading(bool loading)
        {
            IsLoading = loading;
            // Turning loading off restores the default prompt, replacing any refreshing text;
            // turning it on leaves the status message as it is.
            if (!loading)
            {
                StatusMessage = GetDefaultStatusMessage();
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for itself without passing a string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
