namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// Properties of a schedule/program tracking event.
    /// </summary>
    public class SuperProgramProperties
    {
        public string TerminalType { get; set; } = "";
        public string DeviceSn { get; set; } = "";
        public string ProgramName { get; set; } = "";
        public bool IsSuccess { get; set; }
        public string FailureReason { get; set; } = "";
        public string ModelId { get; set; } = "";
        public string ImportWay { get; set; } = "";
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// Properties of an AI creation tracking event.
    /// </summary>
    public class AiCreationProperties
    {
        public string ProgramName { get; set; } = "";
        public string Value { get; set; } = "";
        public bool FromWebPage { get; set; }
    }
}
