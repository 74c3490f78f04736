/*
 * Loads Google Calendar events into day view timelines on a background thread. BeginLoad queues
 * one work item that walks the requested timelines in turn. For each one it asks
 * GoogleCalendarImporter for activities and wraps them in a DayViewLoadResult. Each result or
 * failure goes back through the caller's callback as its own single-timeline dictionary.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once; every result, success or failure, arrives through
            // onLoadComplete on the worker thread.
            ThreadHelper.QueueUserWorkItem(
                () =>
                {
                    try
                    {
                        // onLoadComplete fires once per timeline, so a caller receives several
                        // partial callbacks rather than one combined dictionary.
                        foreach (var timeline in timelinesWithTimestamps.Keys)
                        {
                            try
                            {
                                onLoadComplete(new Timeline[] { timeline }.ToDictionary(
                                    it => it,
                                    it =>
                                    {
                                        // A timeline of any other type throws here, and the catch
                                        // below reports that failure for this timeline alone.
                                        var googleCalendarTimeline = (GoogleCalendarTimeline)it;

                                        // The factories are bound to the current timeline, so
                                        // created groups and activities belong to it; no folders
                                        // are returned.
                                        return new DayViewLoadResult(
                                            googleCalendarImporter.GetEvents(
                                                googleCalendarTimeline.TimelineKey,
                                                () => this.timelineEntityFactory.Create<Group>(timeline),
                                                () => this.timelineEntityFactory.Create<Activity>(timeline),
                                                googleCalendarTimeline.CalendarsToShow,
                                                fromLocalTime,
                                                toLocalTime),
                                            new Folder[0],
                                            null);
                                    }),
                                    null);
                            }
                            catch (Exception ex)
                            {
                                // A failing timeline is reported with a null result and its
                                // exception, and the loop then goes on to the next timeline.
                                onLoadComplete(new Timeline[] { timeline }.ToDictionary(it => it, it => (DayViewLoadResult)null), ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached only when something outside the per-timeline handling throws;
                        // every requested timeline is then reported null with this exception, even
                        // ones already delivered.
                        onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(it => it, it => (DayViewLoadResult)null), ex);
                    }
                });
        }
    }
}
