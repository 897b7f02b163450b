using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program.Models.Entity
{
    /// <summary>
    /// A row of the Playlist table. PlaylistJson holds the serialised PlayListData tree.
    /// </summary>
    public class PlaylistEntity
    {
        public string Uuid { get; set; } = string.Empty;
        public string? Name { get; set; }
        public string? PickPolicy { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string? Thumbpath { get; set; }
        public string? Desc { get; set; }
        public string? RisplayScreen { get; set; }
        public string? Series { get; set; }
        public string? Equipment { get; set; }
        public ProgramType ProgramType { get; set; }

        /// <summary>
        /// Total length in milliseconds; -1 until the backfill has computed it.
        /// </summary>
        public long TotalDuration { get; set; } = -1;

        /// <summary>
        /// -1 until the backfill has assigned it.
        /// </summary>
        public int JTProgramId { get; set; } = -1;
        public DateTime UpdateTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public string? PlaylistJson { get; set; }
    }
}
