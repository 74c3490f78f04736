/*
 * Lists a calendar timeline's activities newest first. It walks day numbers from endDate back to
 * startDate, asks OutlookCalendarImporter for each day's events, and yields them ordered by
 * descending end time. The day start shift is read once per enumeration, so every day window in
 * one pass uses the same shift.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs lazily as an iterator. Nothing is fetched until the caller enumerates, and stopping
        /// early skips the remaining, older days.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            // Counting down makes later days come first. If startDate is greater than endDate,
            // nothing is yielded.
            for (var date = endDate; date >= startDate; date--)
            { //iterate dates to filter only relevant days from Outlook calendar

                var calendarTimeline = (OutlookCalendarTimeline)timeline;
                // Each day's window runs from the shifted start of date to the shifted start of
                // date + 1. For example, date 10 covers the start of day 10 up to the start of day
                // 11.
                var activities = OutlookCalendarImporter.GetEvents(
                    calendarTimeline.OutlookCalendars,
                    calendarTimeline.UseCategories,
                    () => timelineEntityFactory.Create<Group>(calendarTimeline),
                    () => timelineEntityFactory.Create<Activity>(calendarTimeline),
                    date.AsStartDateTime(dayStartShift),
                    (date + 1).AsStartDateTime(dayStartShift),
                    dayStartShift);

                foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
