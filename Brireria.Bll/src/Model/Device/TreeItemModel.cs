using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Model.Device
{
    /// <summary>
    /// An item of the device tree; the tree publishes the selected one as "SelectDeviceTreeItem".
    /// </summary>
    public class TreeItemModel
    {
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// A device item of the tree.
    /// </summary>
    public class TreeDeviceItemModel : TreeItemModel
    {
        public TreeDeviceItemModel(DeviceModel? deviceModel)
        {
            DeviceModel = deviceModel;
            Name = deviceModel?.Sn ?? "";
        }

        public DeviceModel? DeviceModel { get; }
    }
}
