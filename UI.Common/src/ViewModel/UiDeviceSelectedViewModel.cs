using Base.MessageCenter;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.Device;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// A view model that follows the device tree: each "SelectDeviceTreeItem" message (on the UI
    /// thread) is kept as SelectedTreeItemModel and then handed to OnTreeItemSelectChanged.
    /// </summary>
    public abstract class UiDeviceSelectedViewModel : LifecycleViewModelBase
    {
        /// <param name="isStick">true replays the last selection made before this view model existed.</param>
        protected UiDeviceSelectedViewModel(bool isStick)
        {
            MessageCenter.Instance.Subscribe("SelectDeviceTreeItem", OnSelectDeviceTreeItem, isStick);
        }

        /// <summary>
        /// The last selected tree item of any kind.
        /// </summary>
        public TreeItemModel? SelectedTreeItemModel { get; private set; }

        private void OnSelectDeviceTreeItem(object? sender, MessageEventArgs e)
        {
            if (e.Data is TreeItemModel model)
            {
                SelectedTreeItemModel = model;
                OnTreeItemSelectChanged(model);
            }
        }

        protected virtual void OnTreeItemSelectChanged(TreeItemModel model)
        {
        }
    }
}
