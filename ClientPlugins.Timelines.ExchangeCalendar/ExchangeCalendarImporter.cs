/*
 * Turns calendar entries from one of two sources into activities for a requested time range.
 * GetEvents picks the source from the timeline's stored settings: a Login and Password pair goes
 * to the Exchange web service, otherwise an access token goes to the Office 365 service, and with
 * neither it throws. Each source has its own ConvertItemsToActivities overload. Each overload puts
 * every item into a single new group, drops all-day items that do not start at the shifted range
 * start, and clips timed items to the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.DayStartShifting;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Office365CalendarService office365CalendarService,
                        Func<string, string> decryptPassword,
            TimeSpan dayStartShift)
        {

            // The password path is checked first, so a timeline holding both credentials and an
            // access token uses the Exchange web service. A Password without a Login falls through
            // to the token check.
            if (timeline.Properties.TryGetValue("Password", out var passwordObject))
            {
                if (timeline.Properties.TryGetValue("Login", out var username))
                {
                    // The stored password is passed through decryptPassword before it is sent.
                    var calendarItems = ExchangeCalendarService.GetCalendarItems(
                        (string)username,
                        decryptPassword((string)passwordObject),
                        from,
                        to);
                    return ConvertItemsToActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
                }
            }

            if (timeline.AccessToken != null)
            {
                // Blocks on the asynchronous call, so a failure surfaces through Result as an
                // AggregateException.
                var calendarItems = office365CalendarService.GetCalendarItems(from, to, timeline).Result;
                return ConvertItemsToActivities(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift);
            }
            throw new Exception("Legacy API support has been discontinued. Please update your settings.");

        }

        private static Activity[] ConvertItemsToActivities(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] calendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            var result = new List<Activity>();
            // Every activity returned by one call shares this one group, so they all show the same
            // name and orange color.
            var group = getNewGroup();
            group.DisplayName = "Unknown calendar item";
            group.SourceId = "Unknown calendar item";
            group.Color = ColorHelper.RgbValuesToColor(242, 143, 56);
            group.DisplayKey = group.DisplayName;

            for (var i = 0; i < calendarItems.Length; i++)
            {
                var calendarItem = calendarItems[i];
                // All-day items are kept only when their local start equals the shifted start of
                // from, so an all-day event is imported only for the range whose shifted start
                // matches its own start.
                var shiftedStartTime = from.GetShiftedTime(dayStartShift);
                if (calendarItem.IsAllDayEvent && shiftedStartTime != calendarItem.Start.ToLocalTime())
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = calendarItem.ItemId.Id;
                // Builds a label such as "Standup (at Room 2) [Red & Blue]" from the subject, the
                // optional location and the categories joined by " & ". Empty or missing parts are
                // left out.
                activity.DisplayName = $"{calendarItem.Subject}{(string.IsNullOrEmpty(calendarItem.Location) ? "" : $" (at {calendarItem.Location})")}{(calendarItem.Categories == null || calendarItem.Categories.Length == 0 ? "" : $" [{string.Join(" & ", calendarItem.Categories)}]")}";
                // The bare subject is kept apart from the decorated label.
                activity.AdditionalData = calendarItem.Subject;
                activity.Group = group;


                if (calendarItem.IsAllDayEvent)
                {
                    // An all-day item covers the whole requested range and is marked not active.
                    // Timed items leave IsActive as the new activity already has it.
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Timed items are clipped to the range: with from 09:00, to 17:00 and an item
                    // from 08:00 to 10:00 local, the activity runs from 09:00 to 10:00.
                    activity.StartTime = from > calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime();
                    activity.EndTime = to < calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime();
                }

                result.Add(activity);
            }

            return result.ToArray();
        }

        private static Activity[] ConvertItemsToActivities(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            Office365CalendarItem[] office365CalendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            var result = new List<Activity>();
            var group = getNewGroup();
            group.DisplayName = "Unknown calendar item";
            group.SourceId = "Unknown calendar item";
            group.Color = ColorHelper.RgbValuesToColor(242, 143, 56);
            group.DisplayKey = group.DisplayName;

            for (var i = 0; i < office365CalendarItems.Length; i++)
            {
                var office365CalendarItem = office365CalendarItems[i];
                var shiftedStartTime = from.GetShiftedTime(dayStartShift);
                // Unlike the timed case below, this compares start.dateTime as it is, without
                // converting it to local time.
                if (office365CalendarItem.isAllDay && shiftedStartTime != office365CalendarItem.start.dateTime)
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = office365CalendarItem.id;
                // Uses the same label format as the Exchange overload, taken from
                // location.displayName and the categories list.
                activity.DisplayName = $"{office365CalendarItem.subject}{(string.IsNullOrEmpty(office365CalendarItem.location.displayName) ? "" : $" (at {office365CalendarItem.location.displayName})")}{(office365CalendarItem.categories == null || office365CalendarItem.categories.Count <= 0 ? "" : $" [{string.Join(" & ", office365CalendarItem.categories)}]")}";
                activity.AdditionalData = office365CalendarItem.subject;
                activity.Group = group;


                if (office365CalendarItem.isAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    activity.StartTime = from > office365CalendarItem.start.dateTime.ToLocalTime() ? from : office365CalendarItem.start.dateTime.ToLocalTime();
                    activity.EndTime = to < office365CalendarItem.end.dateTime.ToLocalTime() ? to : office365CalendarItem.end.dateTime.ToLocalTime();
                }

                result.Add(activity);
            }

            return result.ToArray();
        }
    }
}
