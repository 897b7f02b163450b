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
            Loaded += (s, e) => (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }
    }
}
