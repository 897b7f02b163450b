namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// The outcome of a caller's check of the text typed into a GeneralPromptBox.
    /// </summary>
    public class CustomVerificationResult
    {
        public bool IsVerificationPassed { get; set; }

        /// <summary>
        /// Shown under the text box when the check fails.
        /// </summary>
        public string ReminderInformation { get; set; } = "";
    }
}
