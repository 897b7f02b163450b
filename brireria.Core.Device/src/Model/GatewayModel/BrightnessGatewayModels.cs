/*
 * Plain JSON bodies for the brightness gateway paths: the v2 mode, the sensor policy with its
 * segments and time window, and the timing policy as a list of cron-driven conditions.
 */
using brireria.Core.Device.Control.Brightness.Model;

namespace brireria.Core.Device.Model.GatewayModel
{
    /// <summary>
    /// Body of "/terminal/core/v2/brightness/mode".
    /// </summary>
    public class BrightnessNewMode
    {
        public int AdjustModel { get; set; }
    }

    /// <summary>
    /// Sensor policy, body of "/terminal/core/v1/brightness/auto-policy".
    /// </summary>
    public class AutoBrightSolution
    {
        /// <summary>
        /// Starts as an empty list, so a policy built without segments serializes as an empty array
        /// rather than null.
        /// </summary>
        public List<Segment> SegmentList { get; set; } = new List<Segment>();

        public OpticalFailureInfo? OpticalFailureInfo { get; set; }

        public string? StartTime { get; set; }

        public string? EndTime { get; set; }
    }

    /// <summary>
    /// Timing policy, body of "/terminal/core/v1/brightness/timing-policy".
    /// </summary>
    public class TimesBrightSolution
    {
        public List<TimeCondition> Conditions { get; set; } = new List<TimeCondition>();
    }

    public class TimeCondition
    {
        public string? Cron { get; set; }

        public string? StartTime { get; set; }

        public string? EndTime { get; set; }

        public int ScreenBrightness { get; set; }

        public bool Enable { get; set; }
    }
}
