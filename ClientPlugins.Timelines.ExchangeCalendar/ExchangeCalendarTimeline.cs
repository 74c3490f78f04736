/*
 * A calendar timeline that keeps its settings in the base Properties dictionary under fixed string
 * keys. Each property reads through GetPropertyValueOrDefault and writes by assigning the entry,
 * so a set replaces any earlier value for that key. The importer reads AccessToken to choose the
 * Office 365 path. It reads Login and Password straight from Properties, since those have no typed
 * accessor here.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get => GetPropertyValueOrDefault<int>("Color");
            set => this.Properties["Color"] = value;
        }

        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>("AccessToken");
            set => this.Properties["AccessToken"] = value;
        }

        /// <summary>
        /// The token cache is kept as an int array, and its format is named separately in
        /// SerializedTokenCacheFormat.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
            set => this.Properties["SerializedTokenCache"] = value;
        }

        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>("ValidUntilUtc");
            set => this.Properties["ValidUntilUtc"] = value;
        }

        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
            set => this.Properties["SerializedTokenCacheFormat"] = value;
        }

        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            set => this.Properties["ExchangeCalendarId"] = value;
        }

        public ExchangeCalendarTimeline(
            TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
