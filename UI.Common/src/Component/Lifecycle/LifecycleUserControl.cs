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
            Loaded += (s, e) => (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }
    }
}
