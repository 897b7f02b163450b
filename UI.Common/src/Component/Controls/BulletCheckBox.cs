using System.Windows.Controls;

namespace Brireria.UI.Common.Component.Controls
{
    /// <summary>
    /// An on/off switch; it keeps the check box look and behaviour (IsChecked is the state).
    /// </summary>
    public class BulletCheckBox : CheckBox
    {
    }
}
