/*
 * Timeline subclass that keeps the selected calendars and the category flag in the base Properties
 * dictionary instead of in fields.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public List<OutlookCalendar> OutlookCalendars
        {
            // When the value is absent, a new empty list is stored through the setter, so later
            // reads return that same list and edits to it are kept.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>(PropertyNames.OutlookCalendars) ?? (OutlookCalendars = new List<OutlookCalendar>());
            set => Properties[PropertyNames.OutlookCalendars] = value;
        }

        public bool UseCategories
        {
            // A missing flag is stored as false on first read.
            get => GetPropertyValueOrDefault<bool?>(PropertyNames.UseCategories) ?? (UseCategories = false);
            set => Properties[PropertyNames.UseCategories] = value;
        }
    }
}
