/*
 * Reads appointments from the Outlook application that is already running, through late-bound COM.
 * Every object is reached through reflection wrappers from the active Outlook.Application and its
 * MAPI namespace. GetEvents narrows each chosen calendar's items to the window and turns them into
 * activities, sharing one group per calendar or category across all calendars. GetCalendarFolders
 * walks the folder tree depth-first from the default calendar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>Reads the calendars of the Outlook running on this machine.</summary>
    public static class OutlookCalendarImporter
    {
        private const int CalendarFolderType = 9;

        /// <summary>
        /// The appointments of the calendars that overlap [from, to), recurrences included, as
        /// activities grouped by calendar or, with useCategories, by category.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> calendars, bool useCategories, Func<Group> createGroup,
            Func<Activity> createActivity, DateTime from, DateTime to, DayStartShift dayStartShift)
        {
            var session = GetSession();
            var groups = new Dictionary<string, Group>();
            var activities = new List<Activity>();
            foreach (var calendar in calendars)
            {
                var items = Wrap(Wrap(session.GetFolderFromID(calendar.OutlookCalendarId)).Items);
                // Recurring appointments are expanded only when the items are sorted by Start
                // before IncludeRecurrences is set, so the order of these two lines matters. An
                // expanded collection's Count is not usable, which is why the loop below walks it
                // with GetFirst and GetNext.
                items.Sort("[Start]");
                items.IncludeRecurrences = true;
                // The filter keeps items that start before `to` and end after `from`, which means
                // they overlap the window. The time text is cut to minutes, so seconds are
                // dropped.
                var restricted = Wrap(items.Restrict($"[Start] < '{FormatTime(to)}' AND [End] > '{FormatTime(from)}'"));
                for (object item = restricted.GetFirst(); item != null; item = restricted.GetNext())
                {
                    var appointment = Wrap(item);
                    DateTime start = appointment.Start;
                    DateTime end = appointment.End;
                    bool isAllDay = appointment.AllDayEvent;
                    // An all-day appointment is kept only if it covers the whole window. It must
                    // start no later than the start date of `from` and end no earlier than the
                    // start date of `to`, both under the day-start shift.
                    if (isAllDay && (start > from.AsStartDate(dayStartShift) || end < to.AsStartDate(dayStartShift)))
                        continue;

                    // Only the first category counts: "Work, Travel" gives "Work", and null gives
                    // "".
                    string category = ((string)appointment.Categories ?? "").Split(',')[0].Trim();
                    // Groups are keyed by name across all calendars. A category found in two
                    // calendars, or a category that matches a calendar name, shares one group, and
                    // that group takes the colour of the first calendar that produced it.
                    var groupName = useCategories && category != "" ? category : calendar.Name;
                    if (!groups.TryGetValue(groupName, out var group))
                    {
                        group = createGroup();
                        group.SourceId = groupName;
                        group.DisplayName = groupName;
                        group.DisplayKey = groupName;
                        group.Color = calendar.Color;
                        groups[groupName] = group;
                    }

                    string location = appointment.Location;
                    var activity = createActivity();
                    activity.SourceId = appointment.EntryID;
                    activity.DisplayName = appointment.Subject + (string.IsNullOrEmpty(location) ? "" : $" ({location})");
                    activity.Group = group;
                    // An all-day appointment becomes an inactive activity spanning the whole
                    // window. A timed appointment is clipped to the window: with a window of
                    // 9:00–17:00, an appointment at 8:00–10:00 becomes 9:00–10:00.
                    activity.IsActive = !isAllDay;
                    activity.StartTime = isAllDay || from > start ? from : start;
                    activity.EndTime = isAllDay || to < end ? to : end;
                    activities.Add(activity);
                }
            }
            return activities.ToArray();
        }

        /// <summary>Outlook's default calendar folder and the calendar folders beneath it.</summary>
        public static OutlookCalendarFolder[] GetCalendarFolders()
        {
            var folders = new List<OutlookCalendarFolder>();
            AddFolder(Wrap(GetSession().GetDefaultFolder(CalendarFolderType)), folders);
            return folders.ToArray();
        }

        private static void AddFolder(dynamic folder, List<OutlookCalendarFolder> folders)
        {
            // Each parent is added before its subfolders, so the default calendar is always first
            // in the result.
            folders.Add(new OutlookCalendarFolder { Name = folder.Name, Id = folder.EntryID });
            foreach (object subfolder in folder.Folders)
                AddFolder(Wrap(subfolder), folders);
        }

        private static dynamic GetSession() =>
            Wrap(Wrap(MarshalEx.GetActiveObject("Outlook.Application")).GetNamespace("MAPI"));

        private static dynamic Wrap(object comObject) => ReflectionDynamicWrapperExtension.GetReflectionDynamicWrapper(comObject);

        /// <summary>
        /// The invariant culture keeps the slashes and the 24-hour form fixed whatever the
        /// machine's locale, so the Restrict filter text does not vary.
        /// </summary>
        private static string FormatTime(DateTime time) => time.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
    }
}
