/*
 * Holds one stored schedule: its Uuid key, an optional name, size, file size and two timestamps;
 * Uuid starts empty rather than null.
 */
namespace Brireria.Core.Program.Models.Entity
{
    /// <summary>
    /// A row of the Schedule table.
    /// </summary>
    public class ScheduleEntity
    {
        public string Uuid { get; set; } = string.Empty;
        public string? Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public long FileSize { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
