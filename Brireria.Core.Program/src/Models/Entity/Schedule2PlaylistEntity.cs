namespace Brireria.Core.Program.Models.Entity
{
    /// <summary>
    /// A row of the Schedule2Playlist table: one playlist placed in a schedule for a date range.
    /// </summary>
    public class Schedule2PlaylistEntity
    {
        public string Uuid { get; set; } = string.Empty;
        public string? ScheduleUuid { get; set; }
        public string? PlaylistUuid { get; set; }
        public string? ConstraintName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public string? RepeatDays { get; set; }
    }
}
