using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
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
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var calendarTimeline = (OutlookCalendarTimeline)timeline;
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
                    ApplicationLog.WriteError(e);
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
