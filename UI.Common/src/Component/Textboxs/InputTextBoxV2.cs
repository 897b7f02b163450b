using System.Windows.Controls;

namespace Brireria.UI.Common.Component.Textboxs
{
    /// <summary>
    /// The application's plain single-line input box (Text is the input).
    /// </summary>
    public class InputTextBoxV2 : TextBox
    {
    }
}
