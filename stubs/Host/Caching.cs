// Stand-in for the host's caching and URL helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// A cache that keeps at most <c>capacity</c> entries (all when null), dropping the least
    /// recently used, and treats an entry older than the time span as absent.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? _capacity;
        private readonly TimeSpan? _timeToLive;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Added)> _order = new();
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Added)>> _entries = new();

        public LruCache(int? capacity, TimeSpan? timeToLive)
        {
            _capacity = capacity;
            _timeToLive = timeToLive;
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (_entries)
                {
                    if (_entries.Remove(key, out var old))
                        _order.Remove(old);
                    _entries[key] = _order.AddFirst((key, value, DateTime.UtcNow));
                    if (_entries.Count > _capacity)
                    {
                        _entries.Remove(_order.Last.Value.Key);
                        _order.RemoveLast();
                    }
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var node) || IsExpired(node.Value.Added))
                    return default;
                _order.Remove(node);
                _order.AddFirst(node);
                return node.Value.Value;
            }
        }

        public void RemoveExpired()
        {
            lock (_entries)
            {
                foreach (var node in _entries.Values.Where(n => IsExpired(n.Value.Added)).ToList())
                {
                    _entries.Remove(node.Value.Key);
                    _order.Remove(node);
                }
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
