using System.Runtime.CompilerServices;

namespace Brireria.Base.Uitls.Models
{
    /// <summary>
    /// A view model whose view tells it when it has loaded (the Lifecycle windows and controls call
    /// OnLoaded from their Loaded event).
    /// </summary>
    public class LifecycleViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Called once the view showing this view model has loaded.
        /// </summary>
        public virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged; false when the value was already there.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName ?? "");
            return true;
        }
    }
}
