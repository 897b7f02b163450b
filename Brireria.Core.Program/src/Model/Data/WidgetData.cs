using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// One media item on a page or in a container.
    /// </summary>
    public class WidgetData
    {
        private JToken? _metadata;
        private object? _metadataObject;

        public Guid Uuid { get; set; }
        public string? Name { get; set; }

        /// <summary>
        /// A MediaTypeEnum name.
        /// </summary>
        public string? Type { get; set; }
        public string? OriginalType { get; set; }
        public long Duration { get; set; }
        public int? RepeatCount { get; set; }

        /// <summary>
        /// The media file the widget plays; null for widgets without one.
        /// </summary>
        public string? MediaPath { get; set; }

        /// <summary>
        /// The media's own settings. Once read through GetMetadata, the object handed out is what
        /// is written here, over the stored members it models.
        /// </summary>
        public JToken? Metadata
        {
            get
            {
                if (_metadataObject == null)
                {
                    return _metadata;
                }
                var current = JObject.FromObject(_metadataObject);
                if (_metadata is not JObject stored)
                {
                    return current;
                }
                var merged = (JObject)stored.DeepClone();
                merged.Merge(current, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                return merged;
            }
            set
            {
                _metadata = value;
                _metadataObject = null;
            }
        }

        /// <summary>
        /// The metadata as T, the same object on every call, so changes made to it are saved with
        /// the widget. Reading it as another type starts from the current state. Null when there
        /// is none.
        /// </summary>
        public T? GetMetadata<T>() where T : class
        {
            if (_metadataObject is T cached)
            {
                return cached;
            }
            var token = Metadata;
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            _metadata = token;
            _metadataObject = token.ToObject<T>();
            return (T?)_metadataObject;
        }
    }
}
