/*
 * Shows a text prompt bound to its view model and reports exactly one result to the view model's
 * CallBack.
 */
using System.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// A text prompt over the main window; its DataContext is a GeneralPromptBoxViewModel, whose
    /// CallBack hears Confirm or Cancel when the box closes.
    /// </summary>
    public partial class GeneralPromptBox : MaskWindow
    {
        private bool _answered;

        public GeneralPromptBox()
        {
            InitializeComponent();
            DataContext = new GeneralPromptBoxViewModel();
            Loaded += (_, _) =>
            {
                // Selecting all the text lets typing replace any preset text at once.
                InputBox.Focus();
                InputBox.SelectAll();
            };
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click while the text fails verification.
            if (DataContext is GeneralPromptBoxViewModel { IsConfirmEnabled: true })
            {
                // Confirm is reported before closing, so the Cancel sent from OnClosed is ignored.
                Answer(GeneralPromptBoxResultType.Confirm);
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Every other way out, whether the Cancel button or closing the window, reports
            // Cancel.
            Answer(GeneralPromptBoxResultType.Cancel);
        }

        private void Answer(GeneralPromptBoxResultType result)
        {
            if (!_answered)
            {
                // Set first so the callback runs at most once per box.
                _answered = true;
                (DataContext as GeneralPromptBoxViewModel)?.CallBack?.Invoke(result);
            }
        }
    }
}
