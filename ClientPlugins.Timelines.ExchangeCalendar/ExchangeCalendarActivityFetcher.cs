/*
 * Loads Office 365 calendar entries for a timeline over a span of whole days and hands them back
 * ordered by end time. The constructor keeps the calendar service and the credentials it passes on
 * each call, and Enumerate turns its integer day bounds into local times before querying the
 * service.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPE passwordProtection;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(
            Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalendarService,
            IPE passwordProtection,
            GlobalAppSettings globalAppSettings
        )
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalendarService = office365CalendarService;
            this.passwordProtection = passwordProtection;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(
                Timeline timeline, 
                int startDate, 
                int endDate, 
                string query,
                bool matchAdditionalData)
        {
            // The start day is converted with no day-start shift, so the range begins at that
            // day's local start.
            var start = startDate.ToLocalDateTime(DayStartShift.Zero);
            // One is added to endDate before conversion, so the range's end lies after endDate
            // rather than at its start.
            var end = (endDate + 1).ToLocalDateTime(TimeSpan.Zero);

            // Enumerate is an iterator, so this service call runs only when the caller first moves
            // through the result, not when Enumerate is called.
            var remote = office365CalendarService.GetRecentActivities(credentials, timeline, start, end);

            // OrderBy is a stable sort, so activities with equal end times keep the order the
            // service returned.
            foreach (var r in remote.OrderBy(a => a.EndTime))
            {
                yield return r;
            }
        }
    }
}
