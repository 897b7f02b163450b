using System.Windows;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Enum;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// What a DialogWindow asks: its kind, message, optional tip, and what confirming does.
    /// </summary>
    public class DialogBoxViewModel : LifecycleViewModelBase
    {
        private DialogType _dialogType;
        private string _content = "";
        private string _contentTip = "";
        private Visibility _tipsVisibility = Visibility.Collapsed;

        public DialogType DialogType
        {
            get => _dialogType;
            private set => SetProperty(ref _dialogType, value);
        }

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public string ContentTip
        {
            get => _contentTip;
            set => SetProperty(ref _contentTip, value);
        }

        public Visibility TipsVisibility
        {
            get => _tipsVisibility;
            set => SetProperty(ref _tipsVisibility, value);
        }

        /// <summary>
        /// Run when the user confirms, before the dialog closes.
        /// </summary>
        public Action? ConfirmCallback { get; set; }

        public void SetDialogType(DialogType dialogType)
        {
            DialogType = dialogType;
        }
    }
}
