/*
 * Runs the Exchange calendar timeline plug-in against a local Graph-style server that CalendarHost
 * starts on port 8722, with four events in its data. Timelines are built as after a sign-in,
 * carrying an access token and its expiry. The Search and DayView results are formatted to lines
 * and sorted, so the order the plug-in returns doesn't matter. InZone runs a search under another
 * process time zone and restores the old one afterwards.
 */
using System;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Runs alone, as one of its tests changes the process's time zone.</summary>
    [CollectionDefinition("TimeZone", DisableParallelization = true)]
    public class TimeZoneCollection { }

    /// <summary>The Office 365 calendar plug-in against the Graph calendar view stand-in.</summary>
    [Collection("TimeZone")]
    public class ExchangeCalendarTests : IDisposable
    {
        private const string Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
        private static readonly DateTime Day = new(2026, 12, 14);

        /// <summary>
        /// The times in this data are read as UTC, as the Berlin case shows: each event lands one
        /// hour later there.
        /// </summary>
        private static readonly JObject Data = JObject.Parse("""
            { "token": "graph-token", "pageSize": 2, "events": [
              { "id": "e1", "subject": "Design review", "location": { "displayName": "Room 4" }, "categories": ["Blue", "Work"], "isAllDay": false,
                "start": { "dateTime": "2026-12-14T13:00:00.0000000" }, "end": { "dateTime": "2026-12-14T14:30:00.0000000" } },
              { "id": "e2", "subject": "Office closed", "location": { "displayName": "" }, "categories": [], "isAllDay": true,
                "start": { "dateTime": "2026-12-14T00:00:00.0000000" }, "end": { "dateTime": "2026-12-15T00:00:00.0000000" } },
              { "id": "e3", "subject": "Late deploy", "location": { "displayName": "" }, "isAllDay": false,
                "start": { "dateTime": "2026-12-14T23:00:00.0000000" }, "end": { "dateTime": "2026-12-15T01:00:00.0000000" } },
              { "id": "e4", "subject": "Holiday", "location": { "displayName": "" }, "isAllDay": true,
                "start": { "dateTime": "2026-12-15T00:00:00.0000000" }, "end": { "dateTime": "2026-12-16T00:00:00.0000000" } } ] }
            """);

        /// <summary>
        /// Field initializers run before the constructor body, so the server is up and the plug-in
        /// loaded before GraphUrl is set.
        /// </summary>
        private readonly CalendarHost _host = new("graph", 8722, Data, "ClientPlugins.Timelines.ExchangeCalendar");

        /// <summary>
        /// Points the plug-in's Graph requests at the local server's port.
        /// </summary>
        public ExchangeCalendarTests() => Environment.SetEnvironmentVariable("GraphUrl", "http://127.0.0.1:8722/v1.0");

        public void Dispose() => _host.Dispose();

        /// <summary>A timeline as the wizard saves it after a sign-in.</summary>
        private Finkit.ManicTime.Plugins.Timelines.Timeline Timeline(string token = "graph-token", string validUntilUtc = "2100-01-01T00:00:00Z") =>
            Program.MakeTimeline(_host.Loader, Type, JObject.FromObject(new
            {
                AccessToken = token, ValidUntilUtc = validUntilUtc, SerializedTokenCache = new int[0], SerializedTokenCacheFormat = "MsalV3",
            }));

        /// <summary>
        /// Without a timeline, Search uses one holding the matching token and a far-off expiry, so
        /// no renewal is attempted.
        /// </summary>
        private string[] Search(DateTime from, DateTime to, Finkit.ManicTime.Plugins.Timelines.Timeline timeline = null) =>
            Program.Search(_host.Loader, Type, timeline ?? Timeline(), from, to).Select(Program.Format).OrderBy(l => l).ToArray();

        /// <summary>
        /// TZ is set and TimeZoneInfo's cache is cleared so the new zone applies at once. The
        /// finally block puts back the old value, removing the variable if it was unset, and clears
        /// the cache again so later tests see the original zone.
        /// </summary>
        private static T InZone<T>(string zone, Func<T> run)
        {
            var old = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            try { return run(); }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", old);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>The stand-in gives two events a page, so these read past the first page.</summary>
        [Fact]
        public void DayViewAndSearchGiveTheCalendarsEvents()
        {
            // The day view lists only timed events. It keeps an event that runs past midnight
            // whole, 23:00 to 01:00.
            var dayView = Program.DayView(_host.Loader, Type, Timeline(), Day, Day.AddDays(1)).Select(Program.Format).OrderBy(l => l);
            Assert.Equal(new[]
            {
                "2026-12-14 13:00 | 2026-12-14 14:30 | Design review (at Room 4) [Blue & Work] | Unknown calendar item",
                "2026-12-14 23:00 | 2026-12-15 01:00 | Late deploy | Unknown calendar item",
            }, dayView);

            // Search over one day adds the all-day event as inactive and cuts the late event at
            // the day's end, 00:00. In Berlin, one hour ahead, the 13:00 review becomes 14:00, and
            // the 23:00 deploy starts at local midnight, outside the day.
            Assert.Equal(new[]
            {
                "2026-12-14 00:00 | 2026-12-15 00:00 | Office closed | Unknown calendar item | inactive",
                "2026-12-14 13:00 | 2026-12-14 14:30 | Design review (at Room 4) [Blue & Work] | Unknown calendar item",
                "2026-12-14 23:00 | 2026-12-15 00:00 | Late deploy | Unknown calendar item",
            }, Search(Day, Day));

            // Away from UTC the calendar view is asked for the local day.
            Assert.Equal(new[]
            {
                "2026-12-14 00:00 | 2026-12-15 00:00 | Office closed | Unknown calendar item | inactive",
                "2026-12-14 14:00 | 2026-12-14 15:30 | Design review (at Room 4) [Blue & Work] | Unknown calendar item",
            }, InZone("Europe/Berlin", () => Search(Day, Day)));
        }

        [Fact]
        public void AllDayEventsCountOnlyOnTheRangesFirstDay()
        {
            // The next day's search cuts the late deploy to start at 00:00 and includes that day's
            // all-day holiday.
            var lines = Search(Day.AddDays(1), Day.AddDays(1));
            Assert.Equal(new[]
            {
                "2026-12-15 00:00 | 2026-12-15 01:00 | Late deploy | Unknown calendar item",
                "2026-12-15 00:00 | 2026-12-16 00:00 | Holiday | Unknown calendar item | inactive",
            }, lines);
            // Over two days starting the day before the holiday, the holiday is absent, because it
            // doesn't fall on the range's first day.
            Assert.DoesNotContain(Search(Day, Day.AddDays(1)), l => l.Contains("Holiday"));
        }

        [Fact]
        public void TimelineWithoutTokenOrPasswordFailsWithTheLegacyMessage()
        {
            // Empty settings give a timeline with neither token nor password.
            var timeline = _host.Loader.Timelines.Create(Type, "");
            var error = Assert.Throws<Exception>(() => Search(Day, Day, timeline));
            Assert.Equal("Legacy API support has been discontinued. Please update your settings.", error.Message);
        }

        [Fact]
        public void GraphErrorStatusFailsTheSearch()
        {
            // The server refuses this token with 401. The status text appears either in the thrown
            // exception or in its inner one.
            var error = Assert.ThrowsAny<Exception>(() => Search(Day, Day, Timeline("expired-token")));
            Assert.Contains("StatusCode('Unauthorized')", error.InnerException?.Message ?? error.Message);
        }

        [Fact]
        public void TokenThatRunsOutWithinFiveMinutesIsRenewedFirst()
        {
            // Sign-in isn't rebuilt here, so the renewal stops at MSAL's browser sign-in.
            var soon = Timeline(validUntilUtc: DateTime.UtcNow.AddMinutes(2).ToString("u"));
            // An expiry two minutes away is inside the five-minute margin, so renewal is attempted
            // before any request and fails in MSAL.
            var error = Assert.ThrowsAny<Exception>(() => Search(Day, Day, soon));
            Assert.IsType<Microsoft.Identity.Client.MsalClientException>(error.InnerException ?? error);
        }
    }
}
