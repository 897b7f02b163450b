using Brireria.Core.Program.ProgramCheck.Models;

namespace Brireria.UI.Program.ViewModel.Data
{
    /// <summary>
    /// One error of a program's pre-publish check, as listed in the schedule editor.
    /// </summary>
    public class ProgramCheckErrorItem
    {
        public ProgramCheckErrorItem(string programName, ErrorContent error)
        {
            Error = error;
            Text = $"{programName}: {error.PublishErrorType}";
        }

        public ErrorContent Error { get; }

        public string Text { get; }
    }
}
