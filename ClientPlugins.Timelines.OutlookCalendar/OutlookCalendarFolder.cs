/*
 * Holds the name and id of one Outlook calendar folder as plain settable values.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        private string name;
        private string id;

        public string Name { get => name; set => name = value; }
        public string Id { get => id; set => id = value; }
    }
}
