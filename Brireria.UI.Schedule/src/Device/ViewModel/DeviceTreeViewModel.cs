/*
 * Holds the device tree items and broadcasts the selected item through MessageCenter.
 */
using System.Collections.ObjectModel;
using Base.MessageCenter;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.Device;

namespace Brireria.UI.Device.ViewModel
{
    /// <summary>
    /// The device list: selecting an item publishes it as "SelectDeviceTreeItem", which every
    /// UiDeviceSelectedViewModel receives.
    /// </summary>
    public class DeviceTreeViewModel : ViewModelBase
    {
        private TreeItemModel? _selectedItem;

        /// <summary>
        /// Get-only, so a view binds once and sees changes through the collection itself.
        /// </summary>
        public ObservableCollection<TreeItemModel> Items { get; } = new();

        public TreeItemModel? SelectedItem
        {
            get => _selectedItem;
            set
            {
                // There is no equality check: assigning the same item again notifies and
                // republishes, while clearing the selection to null notifies but publishes
                // nothing.
                _selectedItem = value;
                RaisePropertyChanged();
                if (value != null)
                {
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("SelectDeviceTreeItem", value));
                }
            }
        }
    }
}
