using System.Windows;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Component.Lifecycle
{
    /// <summary>
    /// A window that tells its view model when it has loaded and, once closed, hands the focus
    /// back to its owner.
    /// </summary>
    public class LifecycleWindow : Window
    {
        public LifecycleWindow()
        {
            Loaded += (s, e) => OnWindow_Loaded(s, e);
            Unloaded += (s, e) => OnWindow_UnLoaded(s, e);
        }

        /// <summary>
        /// Whether the owner is activated after this window closes.
        /// </summary>
        protected virtual bool ActivateOwnerOnClosed => true;

        /// <summary>
        /// Runs on Loaded and calls the view model's OnLoaded.
        /// </summary>
        protected virtual void OnWindow_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }

        /// <summary>
        /// Runs on Unloaded, which a window raises once it has closed.
        /// </summary>
        protected virtual void OnWindow_UnLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (ActivateOwnerOnClosed)
            {
                Owner?.Activate();
            }
        }
    }
}
