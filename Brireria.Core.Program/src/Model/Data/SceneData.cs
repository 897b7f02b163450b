using Newtonsoft.Json;

namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// One page of a program with its play rule; durations are in milliseconds.
    /// </summary>
    public class SceneData
    {
        public Guid Uuid { get; set; }
        public PageData? Page { get; set; }

        /// <summary>
        /// "TIMES", "TIMES_COMPLETE" or "DURATION"; blank counts as a times rule.
        /// </summary>
        public string? Rules { get; set; }
        public long? Duration { get; set; }

        /// <summary>
        /// Runtime cache of the page length for one pass; not saved.
        /// </summary>
        [JsonIgnore]
        public long? CalculatedDuration { get; set; }
        public int RepeatCount { get; set; } = 1;
    }

    public class PageData
    {
        public string? Name { get; set; }
        public List<WidgetData>? Widgets { get; set; }
        public List<WidgetContainerData>? WidgetContainers { get; set; }
    }

    /// <summary>
    /// A paging container whose widgets play one after another.
    /// </summary>
    public class WidgetContainerData
    {
        public Guid Uuid { get; set; }
        public WidgetContainerContents? Contents { get; set; }
    }

    public class WidgetContainerContents
    {
        public List<WidgetData>? Widgets { get; set; }
    }
}
