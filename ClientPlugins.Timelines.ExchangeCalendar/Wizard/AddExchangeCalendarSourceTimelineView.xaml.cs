/*
 * Code-behind for the wizard view: the constructor only loads the XAML layout. Behavior lives in
 * the matching view model.
 */
using System.Windows.Controls;
using Microsoft.Identity.Client;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
