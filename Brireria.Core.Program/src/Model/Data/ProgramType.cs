namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// Kind of program; stored as its int value, so the numbers must not move.
    /// </summary>
    public enum ProgramType
    {
        PlayList = 0,

        /// <summary>
        /// Traffic (JT) program: its pages keep the Duration they were given.
        /// </summary>
        JT = 1
    }

    public static class ProgramTypeExtensions
    {
        public static bool IsJtProgram(this ProgramType programType)
        {
            return programType == ProgramType.JT;
        }
    }
}
