/*
 * A popup window owned by the main window and sized to match it; once loaded, it gives its Close
 * method to the view model so the view model can dismiss it, and both click handlers also close
 * it.
 */
using Brireria.UI.Cloud.Login.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Cloud.Login.Views;

public partial class CloudNodeSelectPopView: Brireria.UI.Common.Component.Lifecycle.LifecycleWindow
{
    public CloudNodeSelectPopView()
    {
        InitializeComponent();
        Owner = Application.Current.MainWindow;
        // Without a main window, the size falls back to 1366 by 708.
        Width = Application.Current.MainWindow?.ActualWidth ?? 1366;
        Height = Application.Current.MainWindow?.ActualHeight ?? 708;
    }

    protected override void OnWindow_Loaded(object sender, RoutedEventArgs e)
    {
        base.OnWindow_Loaded(sender, e);
        // Any other DataContext type leaves the view model's close action unset.
        if (DataContext is CloudSelectNodeViewModel vm)
        {
            vm.OnCloseAction = Close;
        }
    }

    /// <summary>
    /// 关闭按钮
    /// </summary>
    private void CloseButton_Click(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
