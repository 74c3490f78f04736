/*
 * Yields a Google Calendar timeline's activities one day at a time, newest day first, by asking
 * the importer for each day's events between day boundaries moved by the global day-start shift.
 * Within each day, events come out sorted by end time, latest first, so the whole sequence runs
 * backwards through time.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.GoogleCalendar
{
  public class GoogleCalendarActivityFetcher : IActivityFetcher
  {
    private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory;
    private readonly GoogleCalendarImporter googleCalendarImporter;


    public GoogleCalendarActivityFetcher(Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory, 
      GoogleCalendarImporter googleCalendarImporter,
      GlobalAppSettings globalAppSettings)
    {
      this.timelineEntityFactory = timelineEntityFactory;
      this.googleCalendarImporter = googleCalendarImporter;
      this.globalAppSettings = globalAppSettings;
    }

    private readonly GlobalAppSettings globalAppSettings;

    /// <summary>
    /// Both dates are inclusive day numbers; if startDate is after endDate the loop never runs and
    /// nothing is yielded.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
      bool matchAdditionalData)
    {
      // The shift is read once, when enumeration begins, so every day in one pass uses the same
      // boundaries.
      var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
      for (int date = endDate; date >= startDate; date--)
      {
        // Casting to GoogleCalendarTimeline fails on the first iteration for any other timeline
        // type. Each day's window runs from the shifted start of date to the shifted start of date
        // + 1.
        foreach (Activity activity in googleCalendarImporter
          .GetEvents(((GoogleCalendarTimeline) timeline).TimelineKey,
            () => timelineEntityFactory.Create<Group>(timeline),
            () => timelineEntityFactory.Create<Activity>(timeline), 
            ((GoogleCalendarTimeline) timeline).CalendarsToShow, 
            WindowsDayStartShiftHelper.AsStartDateTime(date, dayStartShift), 
            WindowsDayStartShiftHelper.AsStartDateTime(date + 1, dayStartShift)).OrderByDescending(a => a.EndTime))
        {
          yield return activity;
        }
      }
    }
  }
}
