using System.Windows.Controls;

namespace Brireria.UI.Common.Component.Combox
{
    /// <summary>
    /// The application's plain combo box (items, selection and look of a ComboBox).
    /// </summary>
    public class DefaultComboBox : ComboBox
    {
    }
}
