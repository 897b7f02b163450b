using System.Collections.Concurrent;

namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// Thread-safe validation results by IP, kept until removed or cleared.
    /// </summary>
    public class ValidationResultCache
    {
        private readonly ConcurrentDictionary<string, bool> _results = new();

        public bool TryGet(string ip, out bool value) => _results.TryGetValue(ip, out value);

        public void Set(string ip, bool value) => _results[ip] = value;

        public bool Remove(string ip) => _results.TryRemove(ip, out _);

        public void Clear() => _results.Clear();
    }
}
