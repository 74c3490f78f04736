// Stand-in for a running Outlook: a plain object model with only what the Outlook calendar
// plug-in calls (its session, calendar folders and their appointments), its data from a JSON file:
// {"calendars": [{"name", "entryId", "appointments": [{"entryId", "subject", "location", "start",
// "end", "allDayEvent", "categories", "repeatDaily"}]}]}; the first calendar is the default one and
// the others are its subfolders; "repeatDaily" makes that many daily occurrences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Outlook
{
    public class Application
    {
        private readonly NameSpace _session;

        public Application(IEnumerable<Folder> calendars) => _session = new NameSpace(calendars.ToList());

        public static Application FromJson(string path) =>
            new(JsonConvert.DeserializeAnonymousType(File.ReadAllText(path), new { Calendars = new List<Folder>() }).Calendars);

        public NameSpace GetNamespace(string type) => _session;
    }

    public class NameSpace
    {
        private readonly List<Folder> _calendars;

        public NameSpace(List<Folder> calendars)
        {
            _calendars = calendars;
            _calendars[0].Folders = _calendars.Skip(1).ToList();
        }

        public Folder GetDefaultFolder(int folderType) => _calendars[0];

        public Folder GetFolderFromID(string entryId) =>
            _calendars.FirstOrDefault(c => c.EntryID == entryId) ?? throw new ArgumentException("The folder could not be found: " + entryId);
    }

    public class Folder
    {
        public string Name { get; set; }
        public string EntryID { get; set; }
        public List<AppointmentItem> Appointments { get; set; } = new();
        public List<Folder> Folders { get; set; } = new();

        public Items Items => new(Appointments);
    }

    /// <summary>A folder's items: Sort, IncludeRecurrences and Restrict, then GetFirst and GetNext.</summary>
    public class Items
    {
        private static readonly Regex Condition = new(@"\[(Start|End)\]\s*(<|>|<=|>=)\s*'([^']+)'");
        private readonly List<AppointmentItem> _items;
        private int _next;

        public Items(List<AppointmentItem> items) => _items = items;

        public bool IncludeRecurrences { get; set; }

        public void Sort(string property) => _items.Sort((a, b) => a.Start.CompareTo(b.Start));

        /// <summary>The items that meet every [Start]/[End] condition of the filter, joined by AND.</summary>
        public Items Restrict(string filter)
        {
            var conditions = Condition.Matches(filter).Select(m => (Property: m.Groups[1].Value, Operator: m.Groups[2].Value,
                Time: DateTime.ParseExact(m.Groups[3].Value, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture))).ToList();
            var items = IncludeRecurrences ? _items.SelectMany(i => i.Occurrences()) : _items;
            return new Items(items.Where(i => conditions.All(c =>
            {
                var value = c.Property == "Start" ? i.Start : i.End;
                return c.Operator switch
                {
                    "<" => value < c.Time,
                    ">" => value > c.Time,
                    "<=" => value <= c.Time,
                    _ => value >= c.Time,
                };
            })).OrderBy(i => i.Start).ToList());
        }

        public AppointmentItem GetFirst()
        {
            _next = 0;
            return GetNext();
        }

        public AppointmentItem GetNext() => _next < _items.Count ? _items[_next++] : null;
    }

    public class AppointmentItem
    {
        public string EntryID { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDayEvent { get; set; }
        public string Categories { get; set; }
        public int RepeatDaily { get; set; }

        public IEnumerable<AppointmentItem> Occurrences() =>
            Enumerable.Range(0, Math.Max(RepeatDaily, 1)).Select(day => new AppointmentItem
            {
                EntryID = EntryID, Subject = Subject, Location = Location, AllDayEvent = AllDayEvent, Categories = Categories,
                Start = Start.AddDays(day), End = End.AddDays(day),
            });
    }
}
