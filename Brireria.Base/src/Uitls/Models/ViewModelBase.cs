/*
 * Gives view models property-change notice. RaisePropertyChanged called from a property setter
 * picks up that property's name by itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brireria.Base.Uitls.Models
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
