/*
 * Loads Office 365 calendar entries for the day view in the background and reports them through a
 * callback. BeginLoad returns at once. A queued work item asks the calendar service, once per
 * timeline and with the stored credentials, for activities in a window wider than the requested
 * one. It wraps each answer in a DayViewLoadResult and then calls onLoadComplete with every
 * timeline's result, plus any exception that stopped the loop.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPE passwordProtection;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(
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

        /// <summary>
        /// Only the dictionary's keys are read. onLoadComplete runs on the worker thread, not on
        /// the thread that called BeginLoad.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var timelines = timelinesWithTimestamps.Select(a => a.Key).ToArray();

                // The window is widened to start two days before fromLocalTime and end four days
                // after toLocalTime. For a request from the 10th to the 11th, the service is asked
                // for the 8th through the 15th.
                var fromDate = fromLocalTime.SubtractDays(2);
                var toDate = toLocalTime.AddDays(4);
                // Every timeline starts with a null result. If one timeline fails, the callback
                // still gets an entry for each timeline: earlier ones loaded, the failing one and
                // later ones null.
                var results = timelines.ToDictionary(a => a, a => (DayViewLoadResult)null);
                try
                {
                    foreach (var timeline in timelines)
                    {
                        var remote = office365CalendarService.GetRecentActivities(credentials, timeline, fromDate, toDate);

                        var activities = remote.ToArray();
                        // Each result carries the activities, no folders and null as its third
                        // argument.
                        results[timeline] = new DayViewLoadResult(activities, new Folder[0], null);
                    }
                    onLoadComplete(results, null);
                }
                catch (Exception ex)
                {
                    onLoadComplete(results, ex);
                }
            });


        }
    }
}
