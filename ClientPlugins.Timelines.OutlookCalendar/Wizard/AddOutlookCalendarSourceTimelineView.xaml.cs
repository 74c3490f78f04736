/*
 * Code-behind for the wizard view that adds an Outlook calendar timeline; it only loads the layout
 * defined in XAML.
 */
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
