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
            return this.googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(calendar =>
                {
                    DayStartShift dayStartShift = this.globalAppSettings.GetSnapshot(null, false).GetDayStartShift();

                    var group = createGroup();
                    group.SourceId = calendar.Id;
                    group.Color = calendar.Color;
                    group.DisplayName = calendar.Title;
                    group.DisplayKey = group.DisplayName;

                    return calendar.CalendarEvents
                        .Where(isItem => !isItem.IsAllDay ||
                            (DateTimeHelper.FromUnshiftedDateTime(isItem.StartTime) <= from.AsStartDate((TimeSpan)dayStartShift) &&
                             DateTimeHelper.FromUnshiftedDateTime(isItem.EndTime) >= to.AsStartDate((TimeSpan)dayStartShift)))
                        .Select(
                            isItem =>
                            {
                                var activity = createActivity();

                                activity.SourceId = isItem.Id;
                                activity.DisplayName = isItem.Summary +
                                    (string.IsNullOrEmpty(isItem.Location) ? "" : $" ({isItem.Location})");
                                activity.Group = group;
                                activity.AdditionalData = isItem.Description;
                                if (!isItem.IsAllDay)
                                {
                                    activity.StartTime = from > isItem.StartTime ? from : isItem.StartTime;
                                    activity.EndTime = to < isItem.EndTime ? to : isItem.EndTime;
                                }
                                else
                                {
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
