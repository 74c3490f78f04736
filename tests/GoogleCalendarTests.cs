/*
 * Runs the Google Calendar timeline plug-in against a local server that CalendarHost starts on
 * port 8721. The server serves two calendars, "work" and "home", with timed, overnight and
 * multi-day all-day events. Before the plug-in loads, its content folder receives a token stored
 * under the key that the timelines name, so no sign-in is needed. Each timeline lists the calendar
 * ids to read, and the results are formatted and sorted into comparable lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Example;
using Finkit.ManicTime.Plugins.Activities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The Google Calendar plug-in against the Google Calendar API stand-in.</summary>
    public class GoogleCalendarTests : IDisposable
    {
        private const string Type = GoogleCalendarLoaderPlugin.TimelineTypeName;

        private static readonly JObject Data = JObject.Parse("""
            { "token": "google-token", "calendars": [
              { "id": "work", "summary": "Work", "backgroundColor": "#9fc6e7", "events": [
                { "id": "w1", "summary": "Standup", "location": "Room 2", "description": "Daily",
                  "start": { "dateTime": "2026-12-14T09:00:00Z" }, "end": { "dateTime": "2026-12-14T09:15:00Z" } },
                { "id": "w2", "summary": "Late review",
                  "start": { "dateTime": "2026-12-14T23:30:00Z" }, "end": { "dateTime": "2026-12-15T00:30:00Z" } },
                { "id": "w3", "summary": "Holiday", "start": { "date": "2026-12-14" }, "end": { "date": "2026-12-15" } },
                { "id": "w4", "summary": "Conference", "start": { "date": "2026-12-13" }, "end": { "date": "2026-12-17" } } ] },
              { "id": "home", "summary": "Home", "backgroundColor": "#f83a22", "events": [
                { "id": "h1", "summary": "Dentist", "start": { "dateTime": "2026-12-14T15:00:00Z" }, "end": { "dateTime": "2026-12-14T16:00:00Z" } } ] } ] }
            """);

        private readonly CalendarHost _host = new("google", 8721, Data, "ClientPlugins.Timelines.GoogleCalendar", content =>
        {
            // A sign-in leaves its token in the plug-in's data store under the timeline key.
            var store = Directory.CreateDirectory(Path.Combine(content, "GoogleCalendarTokens")).FullName;
            // The file name pairs the token response type with "key1", the TimelineKey used in
            // Timeline below. The large expires_in, counted from IssuedUtc, keeps the token from
            // running out during the tests.
            File.WriteAllText(Path.Combine(store, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-key1"),
                """{"access_token":"google-token","token_type":"Bearer","expires_in":315360000,"IssuedUtc":"2026-01-01T00:00:00Z"}""");
        });

        /// <summary>
        /// Set after the field initializer has loaded the plug-in; it points the plug-in's requests
        /// at the local server.
        /// </summary>
        public GoogleCalendarTests() => Environment.SetEnvironmentVariable("GoogleCalendarUrl", "http://127.0.0.1:8721/calendar/v3/");

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// TimelineKey selects the stored token, and CalendarsToShow limits the calendars that are
        /// read.
        /// </summary>
        private Finkit.ManicTime.Plugins.Timelines.Timeline Timeline(params string[] calendars) =>
            Program.MakeTimeline(_host.Loader, Type, JObject.FromObject(new { TimelineKey = "key1", CalendarsToShow = calendars }));

        private static string[] Lines(System.Collections.Generic.IEnumerable<Activity> activities) =>
            activities.Select(Program.Format).OrderBy(l => l).ToArray();

        [Fact]
        public void DayViewAndSearchGiveTheCalendarsEvents()
        {
            var day = new DateTime(2026, 12, 14);
            // Both all-day events show as inactive and are cut to the day. Conference starts
            // before the day and ends after it, yet shows 00:00 to 00:00. Late review is cut at
            // midnight.
            var expected = new[]
            {
                "2026-12-14 00:00 | 2026-12-15 00:00 | Conference | Work | inactive",
                "2026-12-14 00:00 | 2026-12-15 00:00 | Holiday | Work | inactive",
                "2026-12-14 09:00 | 2026-12-14 09:15 | Standup (Room 2) | Work",
                "2026-12-14 23:30 | 2026-12-15 00:00 | Late review | Work",
            };
            Assert.Equal(expected, Lines(Program.DayView(_host.Loader, Type, Timeline("work"), day, day.AddDays(1))));
            // Search over the single day must give exactly the lines that the day view gives for
            // it.
            Assert.Equal(expected, Lines(Program.Search(_host.Loader, Type, Timeline("work"), day, day)));
        }

        [Fact]
        public void ActivitiesCarryTheEventAndCalendarDetails()
        {
            // Activities are clipped to the range: the standup's start becomes 9:10 and the
            // dentist's end becomes 15:30.
            var activities = Program.DayView(_host.Loader, Type, Timeline("work", "home"),
                new DateTime(2026, 12, 14, 9, 10, 0), new DateTime(2026, 12, 14, 15, 30, 0)).ToList();

            var standup = activities.Single(a => a.SourceId == "w1");
            Assert.Equal(("Standup (Room 2)", "Daily", new DateTime(2026, 12, 14, 9, 10, 0)), (standup.DisplayName, standup.AdditionalData, standup.StartTime));
            // The group color is the calendar's backgroundColor read as a hex number, so "#9fc6e7"
            // becomes 0x9fc6e7.
            Assert.Equal(("Work", 0x9fc6e7), (standup.Group.DisplayName, standup.Group.Color));
            var dentist = activities.Single(a => a.SourceId == "h1");
            Assert.Equal(("Home", 0xf83a22, new DateTime(2026, 12, 14, 15, 30, 0)), (dentist.Group.DisplayName, dentist.Group.Color, dentist.EndTime));
        }

        [Fact]
        public void AllDayEventsCountOnlyWhenTheyCoverTheRangeAndOnlyChosenCalendarsAreRead()
        {
            // Only "home" is read, so no work event appears.
            var lines = Lines(Program.DayView(_host.Loader, Type, Timeline("home"), new DateTime(2026, 12, 14), new DateTime(2026, 12, 16)));
            Assert.Equal(new[] { "2026-12-14 15:00 | 2026-12-14 16:00 | Dentist | Home" }, lines);

            // Over two days, Conference covers the whole range and shows cut to it. Holiday covers
            // only the first day and is left out.
            lines = Lines(Program.DayView(_host.Loader, Type, Timeline("work"), new DateTime(2026, 12, 14), new DateTime(2026, 12, 16)));
            Assert.Contains("2026-12-14 00:00 | 2026-12-16 00:00 | Conference | Work | inactive", lines);
            Assert.DoesNotContain(lines, l => l.Contains("Holiday"));
        }

        [Fact]
        public async Task WizardShowsTheErrorWhenTheEditedTimelinesCalendarsCantBeRead()
        {
            // Port 1 on the loopback address takes no connection, so reading the calendars fails
            // with HttpRequestException.
            Environment.SetEnvironmentVariable("GoogleCalendarUrl", "http://127.0.0.1:1/calendar/v3/");
            var wizard = (AddGoogleCalendarTimelineViewModel)_host.Loader.SourceTypes.AddTimelineViewModelFactories[Type]();
            wizard.State = new TimelineEditorWizardState { EditedTimeline = Timeline("work") };
            var shown = new TaskCompletionSource<Exception>();
            // Error is set while the view loads, so the completion source takes the value from its
            // first change.
            wizard.PropertyChanged += (_, e) => { if (e.PropertyName == "Error") shown.TrySetResult(wizard.Error); };

            // Starts loading the edited timeline's calendars; the wait allows up to 30 seconds for
            // the error to show.
            wizard.OnViewLoaded(false);
            Assert.IsType<HttpRequestException>(await shown.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.False(wizard.ConnectionSuccessful);
        }
    }
}
