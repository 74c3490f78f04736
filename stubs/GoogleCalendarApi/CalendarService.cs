// Stand-in for the package Google.Apis.Calendar.v3 (not served): the calendar list and event list
// requests of the Google Calendar API, on the served Google.Apis, which does the HTTP, the
// authorization and the JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public const string DefaultBaseUri = "https://www.googleapis.com/calendar/v3/";

        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? DefaultBaseUri;
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => Array.Empty<string>();

        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    public class CalendarListResource
    {
        private readonly CalendarService _service;

        public CalendarListResource(CalendarService service) => _service = service;

        public ListRequest List() => new(_service);

        /// <summary>
        /// This request takes no parameters, unlike the package's, which accepts maxResults and
        /// pageToken among others, so it can never ask for a further page.
        /// </summary>
        public class ListRequest : ClientServiceRequest<Data.CalendarList>
        {
            public ListRequest(CalendarService service) : base(service) => InitParameters();

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "users/me/calendarList";
        }
    }

    public class EventsResource
    {
        private readonly CalendarService _service;

        public EventsResource(CalendarService service) => _service = service;

        public ListRequest List(string calendarId) => new(_service, calendarId);

        /// <summary>The events of a calendar within [TimeMin, TimeMax); SingleEvents expands recurring ones.</summary>
        public class ListRequest : ClientServiceRequest<Data.Events>
        {
            public ListRequest(CalendarService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string TimeMinRaw { get; private set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string TimeMaxRaw { get; private set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            public DateTime? TimeMin
            {
                set => TimeMinRaw = value?.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            }

            public DateTime? TimeMax
            {
                set => TimeMaxRaw = value?.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "calendars/{calendarId}/events";

            /// <summary>
            /// Only these four parameters are declared here. The package's request declares many
            /// more, such as maxResults, pageToken and orderBy.
            /// </summary>
            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                RequestParameters.Add("timeMin", new Parameter { Name = "timeMin", ParameterType = "query" });
                RequestParameters.Add("timeMax", new Parameter { Name = "timeMax", ParameterType = "query" });
                RequestParameters.Add("singleEvents", new Parameter { Name = "singleEvents", ParameterType = "query" });
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        [JsonProperty("items")]
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("backgroundColor")]
        public string BackgroundColor { get; set; }
    }

    /// <summary>
    /// The package's Events also carries nextPageToken and nextSyncToken. Without them, a reply
    /// here is always read as a single page.
    /// </summary>
    public class Events
    {
        [JsonProperty("items")]
        public IList<Event> Items { get; set; }
    }

    /// <summary>
    /// Only these six fields are read from an event. Others the API sends, such as status and
    /// recurrence, are dropped here, though the package's Event has them.
    /// </summary>
    public class Event
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("start")]
        public EventDateTime Start { get; set; }

        [JsonProperty("end")]
        public EventDateTime End { get; set; }
    }

    /// <summary>A time (dateTime, an RFC 3339 time) or, for an all-day event, a date (yyyy-MM-dd).</summary>
    public class EventDateTime
    {
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("dateTime")]
        public string DateTimeRaw { get; set; }

        /// <summary>The time on this machine's clock.</summary>
        [JsonIgnore]
        public DateTime? DateTime =>
            DateTimeRaw == null ? null : DateTimeOffset.Parse(DateTimeRaw, CultureInfo.InvariantCulture).LocalDateTime;
    }
}
