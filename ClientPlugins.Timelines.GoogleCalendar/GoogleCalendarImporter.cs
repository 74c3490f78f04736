/*
 * Turns the calendars and events returned by GoogleCalendarService into ManicTime groups and
 * activities for one requested time window. Each calendar becomes one group, and each kept event
 * becomes an activity that points to that group. Timed events are clipped to the window, while
 * all-day events are stretched across it.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarImporter(
            GoogleCalendarService googleCalendarService,
            GlobalAppSettings globalAppSettings)
        {
            this.googleCalendarService = googleCalendarService;
            this.globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
        {
            // .Result blocks until the service call completes, and a failure surfaces as an
            // AggregateException; the day view loader calls this from a worker thread.
            return this.googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(calendar =>
                {
                    DayStartShift dayStartShift = this.globalAppSettings.GetSnapshot(null, false).GetDayStartShift();

                    // One group is made per calendar and shared by all its activities, carrying
                    // the calendar's id, colour and title.
                    var group = createGroup();
                    group.SourceId = calendar.Id;
                    group.Color = calendar.Color;
                    group.DisplayName = calendar.Title;
                    group.DisplayKey = group.DisplayName;

                    // Timed events are always kept. An all-day event is kept only if it starts on
                    // or before the start date of from and ends on or after the start date of to.
                    // Both dates are taken under the configured day start shift.
                    return calendar.CalendarEvents
                        .Where(calendarEvent => !calendarEvent.IsAllDay ||
                            (DateTimeHelper.FromUnshiftedDateTime(calendarEvent.StartTime) <= from.AsStartDate((TimeSpan)dayStartShift) &&
                             DateTimeHelper.FromUnshiftedDateTime(calendarEvent.EndTime) >= to.AsStartDate((TimeSpan)dayStartShift)))
                        .Select(
                            calendarEvent =>
                            {
                                var activity = createActivity();

                                activity.SourceId = calendarEvent.Id;
                                // For example, Summary "Standup" with Location "Room 2" gives
                                // "Standup (Room 2)"; with an empty location it stays "Standup".
                                activity.DisplayName = calendarEvent.Summary +
                                    (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location})");
                                activity.Group = group;
                                activity.AdditionalData = calendarEvent.Description;
                                if (!calendarEvent.IsAllDay)
                                {
                                    // Clipping keeps activities inside the window: with a window
                                    // from 09:00 and an event running 08:00–10:00, the activity
                                    // spans 09:00–10:00.
                                    activity.StartTime = from > calendarEvent.StartTime ? from : calendarEvent.StartTime;
                                    activity.EndTime = to < calendarEvent.EndTime ? to : calendarEvent.EndTime;
                                }
                                else
                                {
                                    // An all-day event covers the whole window and is marked
                                    // inactive, setting it apart from timed events.
                                    activity.StartTime = from;
                                    activity.IsActive = false;
                                    activity.EndTime = to;
                                }
                                return activity;
                            });
                }).ToArray();
        }
    }
}
