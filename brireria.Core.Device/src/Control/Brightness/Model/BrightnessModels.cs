namespace brireria.Core.Device.Control.Brightness.Model
{
    /// <summary>
    /// Screen brightness, body of "/terminal/core/v1/brightness".
    /// </summary>
    public class BrightValue
    {
        public int Brightness { get; set; }
    }

    /// <summary>
    /// Ambient-light arguments, body of "/terminal/core/v1/brightness/env/arg".
    /// </summary>
    public class BrightnessAcquicent
    {
        public int MinBrightness { get; set; }

        public int MaxBrightness { get; set; }
    }

    /// <summary>
    /// Brightness mode as callers see it, whichever protocol version the device speaks.
    /// </summary>
    public class BrightnessMode
    {
        public int AdjustModel { get; set; }
    }

    public enum ConditionType
    {
        TYPE_TIMING,
        TYPE_AUTO
    }

    /// <summary>
    /// Combined brightness policy: sensor segments and conditions (timing, auto).
    /// </summary>
    public class BrightSolution
    {
        public SegmentConfig? SegmentConfig { get; set; }

        public List<BrightCondition> Conditions { get; set; } = new List<BrightCondition>();
    }

    public class SegmentConfig
    {
        public List<Segment> Segments { get; set; } = new List<Segment>();

        public OpticalFailureInfo? OpticalFailureInfo { get; set; }
    }

    public class BrightCondition
    {
        public ConditionType ConditionType { get; set; }

        public string? Cron { get; set; }

        public string? StartTime { get; set; }

        public string? EndTime { get; set; }

        public List<int>? Args { get; set; }

        public bool IsConditionEnable { get; set; }
    }

    /// <summary>
    /// One sensor segment: the screen brightness used from an ambient brightness on.
    /// </summary>
    public class Segment
    {
        public int EnvironmentBrightness { get; set; }

        public int ScreenBrightness { get; set; }
    }

    /// <summary>
    /// Screen brightness used while the light sensor fails.
    /// </summary>
    public class OpticalFailureInfo
    {
        public bool Enable { get; set; }

        public int ScreenBrightness { get; set; }
    }
}
