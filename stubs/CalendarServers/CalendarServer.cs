// Stand-ins for two calendar servers, on 127.0.0.1, with their data from a JSON file:
// - graph: Microsoft Graph's calendar view, GET .../me/calendarview?startDateTime=&endDateTime=,
//   data {"token": "...", "pageSize": N, "events": [Graph events]}, in pages of pageSize events
//   (else 10), each page but the last with the next one's @odata.nextLink;
// - google: the Google Calendar API, GET .../users/me/calendarList and
//   GET .../calendars/{id}/events?timeMin=&timeMax=, data {"token": "...", "calendars":
//   [calendar list entries, each with its "events"]}.
// Each answers only requests that carry its token as a bearer token, and gives the events that
// overlap the range asked.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CalendarServers
{
    public static class CalendarServer
    {
        public static void Main(string[] args)
        {
            using var listener = Start(args[0], args[1], int.Parse(args[2]));
            Console.WriteLine($"{args[0]} calendar server on {listener.Prefixes.Single()}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string kind, string dataPath, int port)
        {
            var data = JObject.Parse(File.ReadAllText(dataPath));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    try
                    {
                        Answer(kind, data, context);
                    }
                    catch (Exception e)
                    {
                        Reply(context.Response, 500, new JObject { ["error"] = e.Message });
                    }
                }
            });
            return listener;
        }

        private static void Answer(string kind, JObject data, HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            if (request.Headers["Authorization"] != "Bearer " + data.Value<string>("token"))
                Reply(context.Response, 401, new JObject { ["error"] = new JObject { ["code"] = 401, ["message"] = "Invalid token" } });
            else if (kind == "graph" && path.EndsWith("/me/calendarview", StringComparison.OrdinalIgnoreCase))
            {
                // Events are returned exactly as the data holds them. Graph's calendar view
                // expands a recurring series into its occurrences and gives times in the zone
                // named by a Prefer outlook.timezone header (UTC if none), but this stub does
                // neither.
                var events = Overlapping((JArray)data["events"], request.QueryString["startDateTime"], request.QueryString["endDateTime"]);
                var skip = int.Parse(request.QueryString["$skip"] ?? "0");
                var pageSize = data.Value<int?>("pageSize") ?? 10;
                var page = new JObject { ["value"] = new JArray(events.Skip(skip).Take(pageSize)) };
                if (skip + pageSize < events.Count)
                    page["@odata.nextLink"] = request.Url.AbsoluteUri.Split("&$skip=")[0] + "&$skip=" + (skip + pageSize);
                Reply(context.Response, 200, page);
            }
            else if (kind == "google" && path.EndsWith("/users/me/calendarList"))
                Reply(context.Response, 200, new JObject
                {
                    ["items"] = new JArray(data["calendars"].Select(c =>
                    {
                        var entry = (JObject)c.DeepClone();
                        entry.Remove("events");
                        return entry;
                    })),
                });
            else if (kind == "google" && path.EndsWith("/events"))
            {
                var id = Uri.UnescapeDataString(path.Split('/')[^2]);
                // All matching events come back in one reply, with no nextPageToken, and
                // singleEvents is ignored. A request without timeMin or timeMax fails in Parse and
                // gets a 500, though Google's events list treats both bounds as optional.
                var calendar = data["calendars"].FirstOrDefault(c => c.Value<string>("id") == id);
                if (calendar == null)
                    Reply(context.Response, 404, new JObject { ["error"] = new JObject { ["code"] = 404, ["message"] = "Not Found" } });
                else
                    Reply(context.Response, 200, new JObject
                    {
                        ["items"] = Overlapping((JArray)calendar["events"], request.QueryString["timeMin"], request.QueryString["timeMax"]),
                    });
            }
            else
                Reply(context.Response, 404, new JObject { ["error"] = "no such resource: " + path });
        }

        private static JArray Overlapping(JArray events, string from, string to) =>
            new(events.Where(e => Time(e["start"]) < Parse(to) && Time(e["end"]) > Parse(from)));

        /// <summary>An event's time: Graph's dateTime (UTC), Google's dateTime, or Google's all-day date.</summary>
        private static DateTimeOffset Time(JToken time) =>
            Parse(time.Value<string>("dateTime") ?? time.Value<string>("date"));

        private static DateTimeOffset Parse(string time) =>
            DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

        private static void Reply(HttpListenerResponse response, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes);
            response.Close();
        }
    }
}
