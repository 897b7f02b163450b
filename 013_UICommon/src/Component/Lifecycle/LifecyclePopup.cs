using System.Windows;
using System.Windows.Controls.Primitives;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Component.Lifecycle
{
    /// <summary>
    /// A popup that tells its view model when it has loaded.
    /// </summary>
    public class LifecyclePopup : Popup
    {
        public LifecyclePopup()
        {
            Loaded += (s, e) => OnPopup_Loaded(s, e);
            Unloaded += (s, e) => OnPopup_UnLoaded(s, e);
        }

        /// <summary>
        /// Runs on Loaded and calls the view model's OnLoaded.
        /// </summary>
        protected virtual void OnPopup_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }

        /// <summary>
        /// Runs on Unloaded.
        /// </summary>
        protected virtual void OnPopup_UnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
