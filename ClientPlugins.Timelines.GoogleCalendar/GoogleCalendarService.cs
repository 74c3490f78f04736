/*
 * Each public call signs in for a timeline key through GoogleWebAuthorizationBroker, builds a
 * CalendarService on those credentials and disposes it when the call ends. GetCalendarList returns
 * only calendar ids. GetCalendarEvents lists the calendars again, keeps those whose ids were
 * chosen, and queries each one's events in the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Reads the user's calendars and their events through the Google Calendar API, signed in per
    /// timeline; the sign-in's tokens are kept in the plug-in's content folder.
    /// </summary>
    public class GoogleCalendarService
    {
        // The plug-in's OAuth client; a real app registration's id and secret go here.
        private const string ClientId = "google-calendar-plugin.apps.googleusercontent.com";
        private const string ClientSecret = "google-calendar-plugin-secret";

        private readonly string dataStoreFolder;

        public GoogleCalendarService(string contentDir)
        {
            // All timelines share one folder, and their tokens are kept apart by the timeline key.
            dataStoreFolder = Path.Combine(contentDir, "GoogleCalendarTokens");
        }

        /// <summary>
        /// The timeline key is the user key in the FileDataStore, so each timeline keeps its own
        /// token. When no token is stored, the broker starts an interactive browser sign-in. The
        /// true argument makes dataStoreFolder an absolute path, and the only scope asked for is
        /// read-only calendar access.
        /// </summary>
        public Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            return GoogleWebAuthorizationBroker.AuthorizeAsync(
                new ClientSecrets { ClientId = ClientId, ClientSecret = ClientSecret },
                new[] { CalendarService.Scope.CalendarReadonly },
                timelineKey,
                cancellationToken,
                new FileDataStore(dataStoreFolder, true));
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            using var service = await CreateService(timelineKey);
            return (await ListCalendars(service)).Select(c => new GoogleCalendarListItem { Id = c.Id }).ToArray();
        }

        /// <summary>One group per chosen calendar, with its events that overlap [from, to), recurring ones expanded.</summary>
        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            using var service = await CreateService(timelineKey);
            var groups = new List<CalendarGroup>();
            // A null calendarIds yields no groups. Ids that the account no longer lists are
            // dropped without error, because the filter runs over the listed calendars.
            foreach (var calendar in (await ListCalendars(service)).Where(c => calendarIds != null && calendarIds.Contains(c.Id)))
            {
                var request = service.Events.List(calendar.Id);
                request.TimeMin = from;
                request.TimeMax = to;
                // SingleEvents asks the API to return each occurrence of a recurring event as its
                // own event, within TimeMin and TimeMax.
                request.SingleEvents = true;
                var events = await request.ExecuteAsync();
                // The hex colour is parsed and split into bytes: "#1A2B3C" becomes 0x1A2B3C, then
                // 26, 43 and 60. A missing colour becomes black.
                var rgb = Convert.ToInt32((calendar.BackgroundColor ?? "#000000").TrimStart('#'), 16);
                groups.Add(new CalendarGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.RgbValuesToColor((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb),
                    CalendarEvents = (events.Items ?? new List<Event>()).Select(CalendarEvent.FromGoogleEvent).ToArray(),
                });
            }
            return groups.ToArray();
        }

        private async Task<CalendarService> CreateService(string timelineKey)
        {
            // BaseUri is read from the GoogleCalendarUrl environment variable each time a service
            // is built.
            return new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = await GetCredentialsAsync(timelineKey, CancellationToken.None),
                ApplicationName = "Time tracker calendar timeline",
                BaseUri = Environment.GetEnvironmentVariable("GoogleCalendarUrl"),
            });
        }

        private static async Task<IList<CalendarListEntry>> ListCalendars(CalendarService service)
        {
            // A null Items, which the API returns when there is nothing to list, becomes an empty
            // list so callers can enumerate it.
            return (await service.CalendarList.List().ExecuteAsync()).Items ?? new List<CalendarListEntry>();
        }
    }
}
