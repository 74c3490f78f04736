/*
 * Loads the Outlook calendar plug-in, then registers an in-process Application as the running
 * "Outlook.Application" before each test. That application holds two folders, "main" and "team",
 * with timed, daily-repeating, overnight and all-day appointments. Timelines name the folders by
 * OutlookCalendarId and may group activities by category. The RunningObjects collection keeps
 * other tests that register running objects from running at the same time, and Dispose replaces
 * the registration with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Example;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Win32.COM;
using Newtonsoft.Json.Linq;
using Outlook;
using Xunit;

namespace Tests
{
    /// <summary>The Outlook calendar plug-in against the Outlook stand-in.</summary>
    [Collection("RunningObjects")]
    public class OutlookCalendarTests : IDisposable
    {
        private const string Type = OutlookCalendarLoaderPlugin.TimelineTypeName;
        private readonly PluginLoader _loader = new();
        private static readonly DateTime Day = new(2026, 12, 14);

        public OutlookCalendarTests()
        {
            Assert.All(_loader.Load("ClientPlugins.Timelines.OutlookCalendar"), line => Assert.StartsWith("loaded", line));
            // Gym starts at 18:00 on the evening before the test day and repeats daily
            // (RepeatDaily = 3), so it also occurs at 18:00 on the test day and on the day after.
            MarshalEx.RegisterActiveObject("Outlook.Application", new Application(new[]
            {
                new Folder { Name = "Calendar", EntryID = "main", Appointments = new List<AppointmentItem>
                {
                    new() { EntryID = "a1", Subject = "Planning", Location = "Room 1", Start = Day.AddHours(10), End = Day.AddHours(11), Categories = "Projects, Q4" },
                    new() { EntryID = "a2", Subject = "Gym", Start = Day.AddHours(-6), End = Day.AddHours(-5), RepeatDaily = 3 },
                    new() { EntryID = "a3", Subject = "Late call", Start = Day.AddHours(23.5), End = Day.AddHours(24.5) },
                    new() { EntryID = "a4", Subject = "Company day", Start = Day, End = Day.AddDays(1), AllDayEvent = true },
                } },
                new Folder { Name = "Team", EntryID = "team", Appointments = new List<AppointmentItem>
                {
                    new() { EntryID = "t1", Subject = "Team lunch", Start = Day.AddHours(12), End = Day.AddHours(13) },
                } },
            }));
        }

        public void Dispose() => MarshalEx.RegisterActiveObject("Outlook.Application", null);

        /// <summary>
        /// The name follows the id and every calendar gets Color 7, which the category test expects
        /// back as the group color.
        /// </summary>
        private OutlookCalendarTimeline Timeline(bool useCategories, params string[] calendarIds) =>
            (OutlookCalendarTimeline)Program.MakeTimeline(_loader, Type, JObject.FromObject(new
            {
                OutlookCalendars = calendarIds.Select(id => new OutlookCalendar { Name = id == "main" ? "Calendar" : "Team", Color = 7, OutlookCalendarId = id }),
                UseCategories = useCategories,
            }));

        private string[] DayView(OutlookCalendarTimeline timeline, DateTime from, DateTime to) =>
            Program.DayView(_loader, Type, timeline, from, to).Select(Program.Format).OrderBy(l => l).ToArray();

        [Fact]
        public void DayViewAndSearchGiveTheAppointmentsOfTheTimelinesCalendars()
        {
            // The day view includes the all-day appointment as inactive and the late call cut at
            // midnight. Of Gym's occurrences, only the one on the test day appears.
            var expected = new[]
            {
                "2026-12-14 00:00 | 2026-12-15 00:00 | Company day | Calendar | inactive",
                "2026-12-14 10:00 | 2026-12-14 11:00 | Planning (Room 1) | Calendar",
                "2026-12-14 18:00 | 2026-12-14 19:00 | Gym | Calendar",
                "2026-12-14 23:30 | 2026-12-15 00:00 | Late call | Calendar",
            };
            Assert.Equal(expected, DayView(Timeline(false, "main"), Day, Day.AddDays(1)));
            Assert.Equal(expected, Program.Search(_loader, Type, Timeline(false, "main"), Day, Day).Select(Program.Format).OrderBy(l => l));
        }

        [Fact]
        public void AllDayAppointmentsCountOnlyWhenTheyCoverTheRange()
        {
            // Over two days, the all-day appointment covers only the first day and is left out.
            // Gym's second occurrence and the Team folder's lunch do appear.
            var lines = DayView(Timeline(false, "main", "team"), Day, Day.AddDays(2));
            Assert.DoesNotContain(lines, l => l.Contains("Company day"));
            Assert.Contains("2026-12-15 18:00 | 2026-12-15 19:00 | Gym | Calendar", lines);
            Assert.Contains("2026-12-14 12:00 | 2026-12-14 13:00 | Team lunch | Team", lines);
        }

        [Fact]
        public void UseCategoriesGroupsByTheFirstCategory()
        {
            // With UseCategories, a1's "Projects, Q4" gives the group "Projects", colored by the
            // calendar's Color. a3 has no categories and keeps the calendar name.
            var activities = Program.DayView(_loader, Type, Timeline(true, "main"), Day, Day.AddDays(1)).ToList();
            Assert.Equal(("Projects", 7), (activities.Single(a => a.SourceId == "a1").Group.DisplayName, activities.Single(a => a.SourceId == "a1").Group.Color));
            Assert.Equal("Calendar", activities.Single(a => a.SourceId == "a3").Group.DisplayName);
        }

        [Fact]
        public void OutlookNotRunningFailsTheLoad()
        {
            // With null registered, the running-object lookup fails with MK_E_UNAVAILABLE, which
            // reaches the test wrapped in an AggregateException.
            MarshalEx.RegisterActiveObject("Outlook.Application", null);
            var error = Assert.Throws<AggregateException>(() => DayView(Timeline(false, "main"), Day, Day.AddDays(1)));
            Assert.Contains("MK_E_UNAVAILABLE", error.InnerException.Message);
        }

        [Fact]
        public void WizardSavesTheChosenCalendarsAndShowsThemWhenEdited()
        {
            // A new wizard lists both folders with none checked, so it cannot move on.
            var wizard = (AddOutlookCalendarSourceTimelineViewModel)_loader.SourceTypes.AddTimelineViewModelFactories[Type]();
            wizard.State = new TimelineEditorWizardState();
            wizard.OnViewLoaded(false);
            Assert.Equal(new[] { "Calendar", "Team" }, wizard.Calendars.Select(c => c.OutlookCalendarFolder.Name));
            Assert.False(wizard.CanMoveToNextPage().Result);

            // After the second folder is checked and categories are turned on, CanMoveToNextPage
            // succeeds and leaves one timeline in State.AddedTimelines.
            wizard.Calendars[1].IsChecked = true;
            wizard.UseCategories = true;
            Assert.True(wizard.CanMoveToNextPage().Result);
            var saved = (OutlookCalendarTimeline)Assert.Single(wizard.State.AddedTimelines);
            Assert.Equal(("team", true, OutlookCalendarLoaderPlugin.SourceTypeName), (saved.OutlookCalendars.Single().OutlookCalendarId, saved.UseCategories, saved.SourceTypeName));

            // Loading the view again with the saved timeline as the edited one restores its
            // choice: Calendar unchecked, Team checked.
            wizard.State = new TimelineEditorWizardState { EditedTimeline = saved };
            wizard.OnViewLoaded(false);
            Assert.Equal(new[] { false, true }, wizard.Calendars.Select(c => c.IsChecked));
        }
    }
}
