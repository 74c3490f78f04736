namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>The names under which an Outlook calendar timeline keeps its properties.</summary>
    public static class PropertyNames
    {
        public const string OutlookCalendars = "OutlookCalendars";
        public const string UseCategories = "UseCategories";
    }
}
