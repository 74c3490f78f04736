/*
 * Timeline subtype that keeps a group colour and a list of calendars to show as named entries in
 * the base timeline's Properties. Each getter reads through GetPropertyValueOrDefault with the
 * same key its setter writes.
 */
using System;
using System.Collections.Concurrent;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>("GroupColor");
            set => Properties["GroupColor"] = value;
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
            set => Properties["CalendarsToShow"] = value;
        }

        /// <summary>
        /// The constructor only forwards the type names and display-name callback to Timeline, so
        /// neither property is set until assigned.
        /// </summary>
        public GoogleCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName
        )
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) { }
    }
}
