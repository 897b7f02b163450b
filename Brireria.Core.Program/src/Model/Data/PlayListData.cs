namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// A program: its stored columns (mapped by PlaylistDataAccess) and its page tree.
    /// </summary>
    public class PlayListData
    {
        public string Uuid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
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
        /// The stored TotalDuration column in milliseconds (-1 while not yet computed).
        /// </summary>
        public long TotalDurationFromDb { get; set; }

        /// <summary>
        /// The stored JTProgramId column (-1 while not yet assigned).
        /// </summary>
        public int JTProgramIdFromDb { get; set; }
        public DateTime DesktopUpdatetime { get; set; }
        public DateTime DesktopCreatetime { get; set; }
        public List<SceneData> SceneItems { get; set; } = new List<SceneData>();
    }
}
