/*
 * Drives the loaded plug-ins from a console. It loads every part and prints the results, then
 * reads commands line by line until input ends and prints what each command returns. Commands ask
 * document retrievers or status providers about a described window or process, or run a source
 * type's day view loader or activity fetcher over a timeline built from a JSON file. They can also
 * register a JSON-built object as the active Outlook.Application for the Outlook importer to find.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // "--content" followed by a folder overrides the content root; without it,
            // PluginLoader's default folder is used.
            var contentIndex = Array.IndexOf(args, "--content");
            var loader = new PluginLoader(contentIndex >= 0 ? args[contentIndex + 1] : null);
            foreach (var line in loader.LoadAll())
                Console.WriteLine(line);

            string command;
            while ((command = Console.ReadLine()) != null)
            {
                var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                try
                {
                    foreach (var result in Run(loader, words))
                        Console.WriteLine(result);
                }
                catch (Exception e)
                {
                    // Errors from blocking on a task arrive as AggregateException, so the inner
                    // message is printed. A failing command does not end the loop.
                    Console.WriteLine("error: " + (e is AggregateException a ? a.InnerException : e).Message);
                }
            }
        }

        private static IEnumerable<string> Run(PluginLoader loader, string[] words)
        {
            switch (words[0])
            {
                // The arguments are process name, id and window handle, and the remaining words
                // form the title: "document notepad 42 1234 My notes.txt" gives the title "My
                // notes.txt".
                case "document":
                    var application = new ApplicationInfo
                    {
                        ProcessName = words[1],
                        ProcessId = int.Parse(words[2]),
                        WindowHandle = nint.Parse(words[3]),
                        WindowTitle = string.Join(" ", words.Skip(4)),
                    };
                    // Retrievers are asked in ascending CallOrder, with 0 for those without the
                    // attribute, and the first non-null document wins.
                    var document = loader.Builder.GetAll<IDocumentRetreiver>()
                        .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
                        .Select(r => r.GetDocument(application))
                        .FirstOrDefault(d => d != null);
                    return new[] { document == null ? "no document" : $"{document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}" };
                case "status":
                    var process = new ActiveProcess { ProcessName = words[1], ProcessId = int.Parse(words[2]) };
                    var status = loader.Builder.GetAll<IApplicationStatusProvider>()
                        .Select(p => p.GetApplicationStatus(process, 0)).FirstOrDefault(s => s != null);
                    return new[] { status?.ToString() ?? "no status" };
                case "dayview":
                    // The word order is type, from, to, then the path of the JSON file that
                    // describes the timeline.
                    return DayView(loader, words[1], MakeTimeline(loader, words[1], words[4]), ParseTime(words[2]), ParseTime(words[3]))
                        .Select(Format).ToList();
                case "search":
                    return Search(loader, words[1], MakeTimeline(loader, words[1], words[4]), ParseTime(words[2]), ParseTime(words[3]))
                        .Select(Format).ToList();
                case "outlook":
                    // This registers the object under the same name that
                    // GetActiveObject("Outlook.Application") looks up.
                    MarshalEx.RegisterActiveObject("Outlook.Application", Outlook.Application.FromJson(words[1]));
                    return new[] { "outlook runs with " + words[1] };
                default:
                    return new[] { "unknown command: " + words[0] };
            }
        }

        /// <summary>The activities that the day view loader registered for the type loads.</summary>
        public static IEnumerable<Activity> DayView(PluginLoader loader, string type, Timeline timeline, DateTime from, DateTime to)
        {
            // The callback-style BeginLoad is bridged to a task, and Result blocks until the
            // callback fires. A reported error is rethrown wrapped in AggregateException.
            var loaded = new TaskCompletionSource<IEnumerable<Activity>>();
            Find(loader.SourceTypes.DayViewLoaders, type).BeginLoad(
                new Dictionary<Timeline, object> { [timeline] = null }, from, to,
                (results, error) =>
                {
                    if (error != null)
                        loaded.TrySetException(error);
                    else
                        loaded.TrySetResult(results[timeline].Activities);
                });
            return loaded.Task.Result;
        }

        /// <summary>The activities that the activity fetcher registered for the type finds, over whole days.</summary>
        public static IEnumerable<Activity> Search(PluginLoader loader, string type, Timeline timeline, DateTime fromDate, DateTime toDate) =>
            Find(loader.SourceTypes.ActivityFetchers, type)
                .Enumerate(timeline, fromDate.ToDate(DayStartShift.Zero), toDate.ToDate(DayStartShift.Zero), "", false)
                .ToList();

        /// <summary>A timeline from the registered factory, with the JSON file's properties set on it.</summary>
        public static Timeline MakeTimeline(PluginLoader loader, string type, string jsonPath) =>
            MakeTimeline(loader, type, JObject.Parse(File.ReadAllText(jsonPath)));

        public static Timeline MakeTimeline(PluginLoader loader, string type, JObject properties)
        {
            // Find throws KeyNotFoundException when no factory matches the type.
            var timeline = Find(loader.Timelines.TimelineFactories, type)();
            foreach (var property in properties.Properties())
            {
                // A public writable property is set from the JSON value converted to its type, as
                // with {"UseCategories": true}. Any other name is stored in the Properties bag.
                var member = timeline.GetType().GetProperty(property.Name);
                if (member?.CanWrite == true)
                    member.SetValue(timeline, property.Value.ToObject(member.PropertyType));
                else
                    timeline.Properties[property.Name] = property.Value.ToObject<object>();
            }
            return timeline;
        }

        /// <summary>What is registered under a type name, or under its part after the last '/'.</summary>
        private static T Find<T>(Dictionary<string, T> registered, string type) =>
            registered.FirstOrDefault(r => r.Key == type || r.Key.Split('/').Last() == type).Value
            ?? throw new KeyNotFoundException("nothing is registered for " + type);

        /// <summary>
        /// The text is accepted either as a date alone, read as local midnight, or as a date with
        /// hours and minutes, read as local time.
        /// </summary>
        private static DateTime ParseTime(string text) =>
            DateTime.ParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

        /// <summary>
        /// Each activity prints on one line. The group part is empty when there is no group, and "
        /// | inactive" is appended for inactive activities.
        /// </summary>
        public static string Format(Activity a) =>
            $"{a.StartTime:yyyy-MM-dd HH:mm} | {a.EndTime:yyyy-MM-dd HH:mm} | {a.DisplayName} | {a.Group?.DisplayName}{(a.IsActive ? "" : " | inactive")}";
    }
}
