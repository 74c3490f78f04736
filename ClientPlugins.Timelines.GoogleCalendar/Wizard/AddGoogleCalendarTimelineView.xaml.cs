/*
 * Wizard view for adding a Google Calendar timeline; its code only loads the XAML markup.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView() => InitializeComponent();
    }
}
