/*
 * Holds one calendar's name, color and identifier for a timeline to store.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }
}
