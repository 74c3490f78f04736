// Stand-in for the host's caching and URL helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Finkit.ManicTime.Shared
{
    /// <summary>A cache that treats an entry older than the time span as absent.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly TimeSpan? _timeToLive;
        private readonly Dictionary<TKey, (TValue Value, DateTime Added)> _entries = new();

        public LruCache(int? capacity, TimeSpan? timeToLive) => _timeToLive = timeToLive;

        public TValue this[TKey key]
        {
            set
            {
                lock (_entries)
                    _entries[key] = (value, DateTime.UtcNow);
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (_entries)
                return _entries.TryGetValue(key, out var entry) && !IsExpired(entry.Added) ? entry.Value : default;
        }

        public void RemoveExpired()
        {
            lock (_entries)
            {
                foreach (var key in _entries.Where(e => IsExpired(e.Value.Added)).Select(e => e.Key).ToList())
                    _entries.Remove(key);
            }
        }

        private bool IsExpired(DateTime added) => DateTime.UtcNow - added > _timeToLive;
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        private static readonly Regex Url = new(@"\b(https?|ftp|file)://\S+", RegexOptions.IgnoreCase);

        /// <summary>The first URL in the text, or null.</summary>
        public static Uri ExtractUrl(string text)
        {
            var match = text == null ? null : Url.Match(text);
            return match?.Success == true && Uri.TryCreate(match.Value, UriKind.Absolute, out var uri) ? uri : null;
        }
    }
}
