using System.Windows;
using System.Windows.Input;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// A modal progress box over the main window. It has no close button: the caller closes it
    /// when the work ends; the cancel button only runs CancelCommand.
    /// </summary>
    public partial class ProgressWindow : MaskWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        public string WindowTitle
        {
            get => TitleText.Text;
            set => TitleText.Text = value;
        }

        public string StaticText
        {
            get => StaticTextBlock.Text;
            set => StaticTextBlock.Text = value;
        }

        public bool IsCancelButtonVisible
        {
            get => CancelButton.Visibility == Visibility.Visible;
            set => CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int ProgressValue
        {
            get => (int)Progress.Value;
            set => Progress.Value = value;
        }

        public ICommand? CancelCommand
        {
            get => CancelButton.Command;
            set => CancelButton.Command = value;
        }
    }
}
