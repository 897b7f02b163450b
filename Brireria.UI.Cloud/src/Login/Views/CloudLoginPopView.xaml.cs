/*
 * Code-behind for the sign-in popup that closes it when its view model raises RequestClose. The
 * constructor hooks the view model present after InitializeComponent, and DataContextChanged moves
 * the handler from the old view model to the new one, so only the current one can close the popup.
 * A preview mouse press forwards LoginAction to the view model's ToolbarCommand.
 */
using System.Windows;
using System.Windows.Input;
using Brireria.UI.Cloud.Login.ViewModels;
using Brireria.UI.Common.Component.Lifecycle;
using System.Windows.Controls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;

namespace Brireria.UI.Cloud.Login.Views
{
    public partial class CloudLoginPopView : LifecyclePopup
    {
        public CloudLoginPopView()
        {
            InitializeComponent();

            // 订阅 DataContext 变更
            DataContextChanged += OnDataContextChanged;

            // 尝试订阅当前 DataContext
            if (DataContext is CloudLoginPopViewModel viewModel)
            {
                viewModel.RequestClose += OnRequestClose;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 取消订阅旧的
            if (e.OldValue is CloudLoginPopViewModel oldViewModel)
            {
                // Unhooking keeps a replaced view model from closing this popup and from holding a
                // reference to it.
                oldViewModel.RequestClose -= OnRequestClose;
            }

            // 订阅新的
            if (e.NewValue is CloudLoginPopViewModel newViewModel)
            {
                newViewModel.RequestClose += OnRequestClose;
            }
        }

        private void OnRequestClose()
        {
            this.IsOpen = false;
        }

        private void UIElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is CloudLoginPopViewModel viewModel)
            {
                viewModel.ToolbarCommand.Execute(CloudLoginPopViewModel.LoginAction);
            }
        }
    }
}
