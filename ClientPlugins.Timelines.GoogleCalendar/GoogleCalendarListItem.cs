namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>A calendar of the signed-in user, as the wizard lists it for choosing.</summary>
    public class GoogleCalendarListItem
    {
        public string Id { get; set; }
        public bool IsChecked { get; set; }
    }
}
