using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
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
                    Console.WriteLine("error: " + (e is AggregateException a ? a.InnerException : e).Message);
                }
            }
        }

        private static IEnumerable<string> Run(PluginLoader loader, string[] words)
        {
            switch (words[0])
            {
                case "document":
                    var application = new ApplicationInfo
                    {
                        ProcessName = words[1],
                        ProcessId = int.Parse(words[2]),
                        WindowHandle = nint.Parse(words[3]),
                        WindowTitle = string.Join(" ", words.Skip(4)),
                    };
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
                    var loaded = new TaskCompletionSource<IEnumerable<Activity>>();
                    var timeline = MakeTimeline(loader, words[1], words[4]);
                    Find(loader.SourceTypes.DayViewLoaders, words[1]).BeginLoad(
                        new Dictionary<Timeline, object> { [timeline] = null }, ParseTime(words[2]), ParseTime(words[3]),
                        (results, error) =>
                        {
                            if (error != null)
                                loaded.TrySetException(error);
                            else
                                loaded.TrySetResult(results[timeline].Activities);
                        });
                    return loaded.Task.Result.Select(Format).ToList();
                case "search":
                    return Find(loader.SourceTypes.ActivityFetchers, words[1])
                        .Enumerate(MakeTimeline(loader, words[1], words[4]), ParseTime(words[2]).ToDate(DayStartShift.Zero),
                            ParseTime(words[3]).ToDate(DayStartShift.Zero), "", false)
                        .Select(Format).ToList();
                default:
                    return new[] { "unknown command: " + words[0] };
            }
        }

        /// <summary>A timeline from the registered factory, with the JSON file's properties set on it.</summary>
        private static Timeline MakeTimeline(PluginLoader loader, string type, string jsonPath)
        {
            var timeline = Find(loader.Timelines.TimelineFactories, type)();
            foreach (var property in JObject.Parse(File.ReadAllText(jsonPath)).Properties())
            {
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

        private static DateTime ParseTime(string text) =>
            DateTime.ParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

        public static string Format(Activity a) =>
            $"{a.StartTime:yyyy-MM-dd HH:mm} | {a.EndTime:yyyy-MM-dd HH:mm} | {a.DisplayName} | {a.Group?.DisplayName}{(a.IsActive ? "" : " | inactive")}";
    }
}
