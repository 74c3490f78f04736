/*
 * Loads calendar events for the day view on a background work item and reports them through the
 * completion callback. Each timeline is loaded and reported on its own, as a one-entry dictionary,
 * so the callback may run once per timeline rather than once in total. A failure on one timeline
 * is logged and reported as a null result with its exception, and the loop then moves on to the
 * rest.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The method returns at once. All loading and every callback run on the queued work
            // item, not on the caller's thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var calendarTimeline = (OutlookCalendarTimeline)timeline;
                            // The result carries the events from fromLocalTime to toLocalTime, an
                            // empty folder array and null as the third argument. The day start
                            // shift is read from a fresh settings snapshot for each timeline.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a,
                                a => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
                                        calendarTimeline.OutlookCalendars,
                                        calendarTimeline.UseCategories,
                                        () => timelineEntityFactory.Create<Group>(calendarTimeline),
                                        () => timelineEntityFactory.Create<Activity>(calendarTimeline),
                                        fromLocalTime,
                                        toLocalTime, globalAppSettings.GetSnapshot().GetDayStartShift()),
                                        new Folder[0],
                                        null)), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached when something outside the per-timeline handler fails, such as the
                    // callback throwing from the inner catch. It then reports every timeline,
                    // including ones already reported, with a null result.
                    ApplicationLog.WriteError(e);
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
