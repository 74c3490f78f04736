/*
 * Drives a one-page wizard that connects a Google Calendar timeline. For a new timeline the user
 * authorizes through OAuth under a temporary key, and the account's calendars are then fetched and
 * listed for checking. For an existing timeline the calendars are fetched on load and the saved
 * selection is checked again. When the wizard finishes, CanMoveToNextPage runs ExecuteOKButton on
 * the UI dispatcher, which builds or updates the timeline from the title and the checked
 * calendars. The credential, key and calendar list are shared by authorization, retrieval and
 * saving, so a new timeline saves only after OnAuthorize has stored a credential.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService service;
        public DelegateCommand AuthorizeCommand { get; private set; }
        /// <summary>
        /// Generated once per instance and used for the credential request, the calendar lookup and
        /// the new timeline's TimelineKey, so the stored credential and the saved timeline share
        /// one key.
        /// </summary>
        private readonly string tempTimelineKey = Guid.NewGuid().ToString();
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private UserCredential credential;
        private CancellationTokenSource cancellationTokenSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.service = googleCalendarService;
            Name = Translation.Current["Google Calendar"];
            Title = Translation.Current["Google Calendar"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// Errors from the calendar fetch go to Error because async void would otherwise lose them;
        /// authorization is enabled only for new timelines, since existing ones reuse their own
        /// key.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            var isNewTimeline = State.EditedTimeline == null;
            if (!isNewTimeline)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current["Google Calendar"]
                    : State.EditedTimeline.DisplayName;
                try
                {
                    await RetrieveCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// A cancelled authorization is ignored, and a failed one clears the credential and reports
        /// the error.
        /// </summary>
        private async void OnAuthorize()
        {
            try
            {
                Error = null;
                IsRefreshing = true;
                ShowCancelButton = true;
                // Kept in a field so OnCancel can cancel the pending request; the finally block
                // clears it, so OnCancel does nothing once authorization has ended.
                cancellationTokenSource = new CancellationTokenSource();
                await Authorize(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                //cancelled
            }
            catch (Exception ex)
            {
                credential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                cancellationTokenSource = null;
            }

            // The calendar fetch runs after every authorization attempt, including cancelled or
            // failed ones, and any exception from it is routed to Error.
            try
            {
                await RetrieveCalendarList();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            OnPropertyChanged("Title");
            ConnectionStatusVisible = false;
        }

        /// <summary>
        /// The boolean result is not used by OnAuthorize, which reads the credential field instead.
        /// </summary>
        private async Task<bool> Authorize(CancellationToken cancellationToken)
        {
            credential = await service.GetCredentialsAsync(tempTimelineKey, cancellationToken);
            return credential != null;
        }

        private bool IsAuthorized()
        {
            // Called from a thread-pool task, so Invoke runs the save on the UI thread, where
            // bound properties and wizard state are touched, and blocks until it returns.
            return Application.Current.Dispatcher.Invoke(() => ExecuteOKButton());
        }

        /// <summary>
        /// Returns false to keep the wizard open: a new timeline with no credential yet, or no
        /// calendar checked.
        /// </summary>
        private bool ExecuteOKButton()
        {
            ConnectionStatusVisible = false;
            GoogleCalendarTimeline timeline;
            if (State.EditedTimeline == null)
            {
                if (credential == null)
                {
                    return false;
                }
                // New timelines come from the factory with an empty address and take the temporary
                // key, tying them to the credential obtained during authorization.
                timeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, "");
                timeline.SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
                timeline.SourceAddress = "";
                timeline.TimelineKey = tempTimelineKey;
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }
            // An empty or null title falls back to the localized default name.
            timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Google Calendar"];
            timeline.UpdateInterval = TimeSpan.FromMinutes(0.0);

            // CalendarList is null if retrieval never succeeded; substituting an empty array
            // produces the "choose at least one" error instead of a null reference.
            var calendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(i => i.IsChecked).ToArray();

            if (!calendars.Any())
            {
                Error = new ArgumentException("Choose at least one calendar to save");
                ConnectionStatusVisible = false;
                return false;
            }

            // Only the ids of checked calendars are stored; unchecked calendars are dropped from
            // the timeline.
            timeline.CalendarsToShow = calendars.Select(i => i.Id).ToArray();

            if (State.EditedTimeline == null)
            {
                State.AddTimeline(timeline);
            }
            else
            {
                State.UpdateTimeline(timeline);
            }
            return true;
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                {
                    return;
                }

                title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Also raises ConnectionSuccessful so bindings re-read that computed value whenever the
        /// status area changes.
        /// </summary>
        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                {
                    return;
                }

                connectionStatusVisible = value;
                OnPropertyChanged("ConnectionStatusVisible");
                OnPropertyChanged("ConnectionSuccessful");
            }
        }

        /// <summary>
        /// Each assignment of a different value is passed to ViewHelper.ShowError before the change
        /// notification.
        /// </summary>
        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                {
                    return;
                }

                error = value;
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged("Error");
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value)
                {
                    return;
                }
                calendarList = value;
                OnPropertyChanged("CalendarList");
            }
        }

        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value)
                {
                    return;
                }
                calendarListVisible = value;
                OnPropertyChanged("CalendarListVisible");
            }
        }

        public bool ConnectionSuccessful
        {
            // True when editing an existing timeline or after a credential was obtained, and no
            // error is pending; for example, a new timeline with a credential but a failed fetch
            // reports false.
            get { return (State.EditedTimeline != null || credential != null) && Error == null; }
        }

        /// <summary>
        /// Uses the temporary key for a new timeline and the timeline's own key otherwise. For an
        /// existing timeline, fetched items whose Id appears in CalendarsToShow are checked again:
        /// saved ids {a, b} and fetched calendars a and c leave only a checked, and b is ignored.
        /// </summary>
        private async Task RetrieveCalendarList()
        {
            var timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            if (timeline == null)
            {
                CalendarList = await service.GetCalendarList(tempTimelineKey);
            }
            else
            {
                CalendarList = await service.GetCalendarList(timeline.TimelineKey);

                if (timeline.CalendarsToShow != null)
                {
                    EnumerableHelper.Each(CalendarList, c =>
                    {
                        if (timeline.CalendarsToShow.Contains(c.Id))
                        {
                            c.IsChecked = true;
                        }
                    });
                }
            }
            // Reached only when the fetch did not throw, so the list stays hidden after a failure.
            CalendarListVisible = true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // Runs the save on a background task that then marshals to the dispatcher; the wizard
            // advances only when the save returned true.
            return await Task.Factory.StartNew(() => IsAuthorized());
        }

        /// <summary>
        /// The wizard has a single page, so there is never a next one.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        /// <summary>
        /// Acts only while authorization is pending: it cancels the request and asks the host to
        /// close with Cancel; at other times nothing happens here.
        /// </summary>
        protected override void OnCancel()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }
    }
}
