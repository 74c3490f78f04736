/*
 * Bindable wizard row that pairs a calendar folder with a checked flag and raises PropertyChanged
 * when either one changes.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private OutlookCalendarFolder _selectedCalendarFolder;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Setting the current value returns early, so bindings get no notification for
                // no-op assignments.
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;

                OnPropertyChanged("IsChecked");
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => _selectedCalendarFolder;
            set
            {
                if (_selectedCalendarFolder == value)
                {
                    return;
                }

                _selectedCalendarFolder = value;
                OnPropertyChanged("OutlookCalendarFolder");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts as an empty delegate, so OnPropertyChanged can invoke it without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
