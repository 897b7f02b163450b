/*
 * Keeps one instance per name, loads that name's file once on creation and rewrites the whole file
 * on each SetValue. Reads are served from memory, so changes other processes make to the file
 * after loading are not seen.
 */
using System.IO;
using Config;

namespace Brireria.Base.Utils.Helper
{
    /// <summary>
    /// A persistent string key/value store, one JSON file per name under the config folder.
    /// </summary>
    public class SharePreference
    {
        /// <summary>
        /// Instances are keyed by the raw name, so "ui" and "ui.json" give two instances over the
        /// same file.
        /// </summary>
        private static readonly Dictionary<string, SharePreference> _instances = new();
        private readonly object _lock = new();
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public SharePreference(string name)
        {
            var fileName = name.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? name : name + ".json";
            _path = CommonFolderHelper.GetConfigPath(fileName, "SharePreference");
            // A missing, empty or unparsable file starts an empty store.
            _values = File.Exists(_path)
                ? iJsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new()
                : new();
        }

        public static SharePreference GetInstance(string name)
        {
            lock (_instances)
            {
                if (!_instances.TryGetValue(name, out var instance))
                {
                    instance = new SharePreference(name);
                    _instances[name] = instance;
                }

                return instance;
            }
        }

        public void SetValue(string key, string value)
        {
            lock (_lock)
            {
                _values[key] = value;
                // The file is written under the lock so two setters cannot interleave their
                // writes. An IO exception propagates after the value has already changed in
                // memory.
                File.WriteAllText(_path, iJsonConvert.SerializeObject(_values));
            }
        }

        /// <summary>
        /// Null when the key was never saved.
        /// </summary>
        public string? GetValue(string key)
        {
            lock (_lock)
            {
                return _values.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
