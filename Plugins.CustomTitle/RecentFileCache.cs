/*
 * Remembers the document found for one window, so later lookups from the same window and
 * application can reuse it, and counts failed retries up to a limit. Cache stores an entry.
 * GetOrClearFromCache returns the entry while it still matches; otherwise it drops the entry and
 * resets the counter. CheckJumpListFileRetryExceeded, by default, also drops the entry and adds
 * one retry.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    public class RecentFileCache
    {
        private RecentFileCacheEntry _cache;

        /// <summary>
        /// Consecutive retry count, set back to zero only when a lookup misses the cached entry.
        /// </summary>
        public int _retryCount;

        public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
        {
            _cache = new RecentFileCacheEntry(applicationInfo, documentInfo, DocumentCacheOption.CacheUntilWindowHandleChanges);
        }

        public DocumentInfo GetOrClearFromCache(ApplicationInfo applicationInfo)
        {
            if (_cache == null)
            {
                return null;
            }

            if (_cache.MatchesApplication(applicationInfo))
            {
                return _cache.Document;
            }

            _cache = null;
            _retryCount = 0;
            return null;
        }

        /// <summary>
        /// Returns true once the count passes 20, which is the 21st increment from zero; passing
        /// false only reads the count and keeps the cache.
        /// </summary>
        public bool CheckJumpListFileRetryExceeded( bool incrementCounter = true)
        {
            if (incrementCounter)
            {
                _cache = null;
                _retryCount += 1;
            }

            return _retryCount > 20;
        }

        internal class RecentFileCacheEntry : DocumentCache
        {
            public nint CachedWindowHandle { get; set; }

            public RecentFileCacheEntry(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheOption) : base(applicationInfo, documentInfo, cacheOption)
            {
                this.CachedWindowHandle = applicationInfo.WindowHandle;
            }

            /// <summary>
            /// The cached document is valid only while the base cache is up to date, the window
            /// handle is unchanged and the base match holds.
            /// </summary>
            public bool MatchesApplication(ApplicationInfo anotherApplicationInfo) => IsUpToDate() && anotherApplicationInfo.WindowHandle.Equals(CachedWindowHandle) && IsMatch(anotherApplicationInfo);
        }
    }
}
