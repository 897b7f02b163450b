/*
 * Code-behind for the sign-in form that lets Enter walk the fields: from the user name to the
 * password box, then to the agreement check box, which Enter toggles. In each of these handlers
 * Enter runs LoginCommand instead as soon as LoginBtn is enabled; on the button itself Enter runs
 * it only when it is enabled. The agreement and privacy links pass fixed query strings to the view
 * model's OpenBrowser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.UI.Cloud.Login.ViewModels;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Component.Textboxs;

namespace Brireria.UI.Cloud.Login.Views
{
    /// <summary>
    /// 云端登录页面
    /// </summary>
    public partial class CloudLoginView : LifecycleUserControl
    {
        public CloudLoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击协议链接
        /// </summary>
        private void OnProtocolClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is CloudLoginViewModel viewModel)
            {
                // The string is passed as-is; the two links differ only in their type value.
                viewModel.OpenBrowser("ref=web_fenrelia#/statement?type=AGREE-CFG-10002&ref=web_fenrelia");
            }
        }

        /// <summary>
        /// 点击隐私政策链接
        /// </summary>
        private void OnPrivacyClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is CloudLoginViewModel viewModel)
            {
                viewModel.OpenBrowser("ref=web_fenrelia#/statement?type=AGREE-CFG-10001&ref=web_fenrelia");
            }
        }

        private void UserName_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (LoginBtn.IsEnabled && DataContext is CloudLoginViewModel viewModel)
                {
                    viewModel.LoginCommand.Execute(null);
                }
                else
                {
                    // SetFocusedElement sets logical focus within this scope and Focus moves
                    // keyboard focus, so both end up on the password box.
                    FocusManager.SetFocusedElement(this,PasswordBox);
                    PasswordBox.Focus();
                }

            }
        }

        private void PasswordBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (LoginBtn.IsEnabled && DataContext is CloudLoginViewModel viewModel)
                {
                    viewModel.LoginCommand.Execute(null);
                }
                else
                {
                    FocusManager.SetFocusedElement(this,UserAgreeCb);
                    UserAgreeCb.Focus();
                }
            }
        }

        private void UserAgreeCb_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (LoginBtn.IsEnabled && DataContext is CloudLoginViewModel viewModel)
                {
                    viewModel.LoginCommand.Execute(null);
                }
                else
                {
                    // IsChecked is nullable, so the flip turns true to false and false to true,
                    // while null stays null.
                    UserAgreeCb.IsChecked = !UserAgreeCb.IsChecked;
                    FocusManager.SetFocusedElement(this,UserAgreeCb);
                    UserAgreeCb.Focus();
                }
            }
        }

        private void LoginBtn_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // With the button disabled Enter does nothing here, unlike the field handlers,
                // which move focus.
                if (LoginBtn.IsEnabled)
                {
                    if (DataContext is CloudLoginViewModel viewModel)
                    {
                        viewModel.LoginCommand.Execute(null);
                    }
                }
            }
        }
    }
}
