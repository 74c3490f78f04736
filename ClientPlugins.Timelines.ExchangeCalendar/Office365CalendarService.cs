/*
 * Fetches Office 365 calendar events from Microsoft Graph and turns a calendar timeline's events
 * into activities. GetRecentActivities loads the timeline's stored token into the given
 * credentials, then passes this service to ExchangeCalendarImporter.GetEvents together with group
 * and activity factories, a decrypt delegate and the day start shift. GetCalendarItems renews the
 * injected credentials when they are near expiry, then reads every page of the Graph calendar
 * view. When a timeline is given and the token was renewed, the new token state is written back to
 * that timeline and saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Client.Timelines.Messaging;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Finkit.ManicTime.Shared.Json;
using Office365Authentication = ClientPlugins.Timelines.ExchangeCalendar.Office365Authentication;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        public Office365CalendarService(
            Office365Credentials globCredentials,
            Office365Authentication authentication,
            TimelinesMessageClient timelinesMessageClient,
            ITimelineEntityFactory timelineEntityFactory,
            IPE passwordProtection,
            GlobalAppSettings globalAppSettings)
        {
            _credentials = globCredentials;
            _office365Authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
            _timelineEntityFactory = timelineEntityFactory;
            _passwordProtection = passwordProtection;
            _globalAppSettings = globalAppSettings;
        }

        private readonly Office365Authentication _office365Authentication;
        private readonly Office365Credentials _credentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly IPE _passwordProtection;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>The timeline's events between from and to as activities, with the credentials that the timeline keeps.</summary>
        public Activity[] GetRecentActivities(Office365Credentials credentials, Timeline timeline, DateTime from, DateTime to)
        {
            // The cast throws for any timeline that is not an ExchangeCalendarTimeline, and the
            // credentials are overwritten only when the timeline already holds an access token.
            var calendarTimeline = (ExchangeCalendarTimeline)timeline;
            if (calendarTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(calendarTimeline);
            // The day start shift comes from a fresh settings snapshot on every call.
            return ExchangeCalendarImporter.GetEvents(calendarTimeline,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline), from, to,
                this, _passwordProtection.Decrypt, _globalAppSettings.GetSnapshot().GetDayStartShift());
        }
        
        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // Renews when the token expires within five minutes: ValidUntil 10:03 against now
            // 10:00 gives 10:03 < 10:05, so it renews.
            if (_credentials.ValidUntil < DateTime.UtcNow.Add(TimeSpan.FromMinutes(5)))
            {
                // With no token cache there is nothing to refresh from, so a full authentication
                // runs, and otherwise the refresh is silent.
                if (_credentials.SerializedTokenCache == null)
                {
                    await _office365Authentication.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    await _office365Authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
                }


                // The timeline is saved only after a renewal, so an unchanged token causes no
                // save.
                if (timeline != null)
                {
                    SaveCredentialsToTimeline(timeline);
                }
            }

            // Each call builds its own client and disposes it when the method returns.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _credentials.AccessToken);            
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Asks Graph to return event start and end times in UTC.
            client.DefaultRequestHeaders.Add("Prefer",  "outlook.timezone=\"UTC\"");            
            // Both bounds are converted to UTC and written in the "u" format, which ends in Z.
            var url = $"{PluginResources.GetAppString("GraphUrl")}/me/calendarview?startDateTime={from.ToUniversalTime():u}&endDateTime={to.ToUniversalTime():u}";
            var calendarItems = new List<Office365CalendarItem>();
            while (url != null)
            {
                var response = await client.GetAsync(url).ConfigureAwait(false);

                // The body is read before the status check so that a failed call's message can
                // include it.
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed graph call: StatusCode('{response.StatusCode}'), ErrorMessage: {responseString}");
                }

                var page = JToken.Parse(responseString);
                var value = page["value"];

                // Items from each page are appended in the order the pages arrive.
                calendarItems.AddRange(JsonConvert.DeserializeObject<Office365CalendarItem[]>(value.ToString(), JsonSettings.Default));
                // Graph gives a long result in pages; the next one is at the page's nextLink.
                url = page.Value<string>("@odata.nextLink");
            }
            return calendarItems.ToArray();
        }

        /// <summary>
        /// Copies the renewed token state onto the timeline, keeping the token cache bytes as an
        /// int array and the expiry as ISO 8601 text.
        /// </summary>
        private void SaveCredentialsToTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _credentials.AccessToken;
            timeline.ValidUntilUtc = _credentials.ValidUntil.FormatIso8601();
            timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
            // Waits on the save and keeps the timestamp that the save returns on the timeline.
            timeline.Timestamp = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
        }
    }
}
