using System.Windows;
using System.Windows.Controls;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Component.Lifecycle
{
    /// <summary>
    /// A user control that tells its view model when it has loaded.
    /// </summary>
    public class LifecycleUserControl : UserControl
    {
        public LifecycleUserControl()
        {
            Loaded += (s, e) => OnControl_Loaded(s, e);
            Unloaded += (s, e) => OnControl_UnLoaded(s, e);
        }

        /// <summary>
        /// Runs on Loaded and calls the view model's OnLoaded.
        /// </summary>
        protected virtual void OnControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }

        /// <summary>
        /// Runs on Unloaded.
        /// </summary>
        protected virtual void OnControl_UnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
