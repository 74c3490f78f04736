using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Time;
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

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            for (var date = endDate; date >= startDate; date--)
            { //iterate dates to filter only relevant days from Outlook calendar

                var calendarTimeline = (OutlookCalendarTimeline)timeline;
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
