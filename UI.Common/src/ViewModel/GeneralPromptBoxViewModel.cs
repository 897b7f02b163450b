/*
 * Backs the prompt box: the title texts, the entered text, an optional validator, and the
 * resulting reminder and confirm state. Verify is the only code that sets ReminderInformation and
 * IsConfirmEnabled, and it runs whenever the text or the validator is assigned, so either may be
 * assigned first.
 */
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Enum;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// A one-line text prompt: the text is checked on every change by TextBoxCustomVerification;
    /// confirming is allowed only for non-blank text that passes.
    /// </summary>
    public class GeneralPromptBoxViewModel : LifecycleViewModelBase
    {
        private string _title = "";
        private string _secondTitle = "";
        private bool _secondHeadVisibility;
        private string _textBoxText = "";
        private Func<string, CustomVerificationResult>? _textBoxCustomVerification;
        private string _reminderInformation = "";
        /// <summary>
        /// False at start, so an empty prompt cannot be confirmed until text is entered.
        /// </summary>
        private bool _isConfirmEnabled;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string SecondTitle
        {
            get => _secondTitle;
            set => SetProperty(ref _secondTitle, value);
        }

        /// <summary>
        /// Whether the second heading (SecondTitle) shows.
        /// </summary>
        public bool SecondHeadVisibility
        {
            get => _secondHeadVisibility;
            set => SetProperty(ref _secondHeadVisibility, value);
        }

        public string TextBoxText
        {
            get => _textBoxText;
            set
            {
                SetProperty(ref _textBoxText, value);
                // Runs after every assignment, including one that leaves the text unchanged.
                Verify();
            }
        }

        public Func<string, CustomVerificationResult>? TextBoxCustomVerification
        {
            get => _textBoxCustomVerification;
            set
            {
                _textBoxCustomVerification = value;
                // Assigning a validator after the text rechecks the current text at once.
                Verify();
            }
        }

        public string ReminderInformation
        {
            get => _reminderInformation;
            private set => SetProperty(ref _reminderInformation, value);
        }

        public bool IsConfirmEnabled
        {
            get => _isConfirmEnabled;
            private set => SetProperty(ref _isConfirmEnabled, value);
        }

        /// <summary>
        /// Told how the box was left.
        /// </summary>
        public Action<GeneralPromptBoxResultType>? CallBack { get; set; }

        private void Verify()
        {
            // Blank or whitespace-only text hides any reminder and disables confirm without
            // calling the validator.
            if (string.IsNullOrWhiteSpace(_textBoxText))
            {
                ReminderInformation = "";
                IsConfirmEnabled = false;
                return;
            }

            var result = _textBoxCustomVerification?.Invoke(_textBoxText);
            // No validator, or a validator that returns null, counts as passed: "abc" with no
            // validator enables confirm. A failing result shows its own ReminderInformation.
            var passed = result?.IsVerificationPassed ?? true;
            ReminderInformation = passed ? "" : result!.ReminderInformation;
            IsConfirmEnabled = passed;
        }
    }
}
