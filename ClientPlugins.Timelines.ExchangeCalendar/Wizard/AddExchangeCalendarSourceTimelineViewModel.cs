/*
 * Drives the single wizard page that adds or edits an Exchange calendar timeline. Loading an
 * existing timeline copies its title, update interval and stored token into the page, then tests
 * the connection. TestConnection refreshes the token and makes one calendar request, and it
 * reports the outcome through IsAuthSuccess, Error and ConnectionStatusVisible. Moving on checks
 * the interval on the UI thread and saves the timeline. It is always the last page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;
		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly Office365Authentication _authentication;
		private readonly Office365Credentials _credentials;
		private readonly Office365CalendarService _office365CalendarService;
		private readonly IPE _passwordProtection;
		private readonly GlobalAppSettings _globalAppSettings;
		private bool _isViewLoaded;
		private string _updateInterval;
		private string _title;
		private bool _connectionStatusVisible;
		private bool _isAuthSuccess;
		private Exception _error;

		public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalendarService, IPE passwordProtection, GlobalAppSettings globalAppSettings)
		{
			_timelineFactory = timelineFactory;
			_timelineEntityFactory = timelineEntityFactory;
			_credentials = credentials;
			_authentication = authentication;
			_office365CalendarService = office365CalendarService;
			_passwordProtection = passwordProtection;
			_globalAppSettings = globalAppSettings;

			// Name and Title start from the same translated text. OnViewLoaded replaces Title when
			// an existing timeline is being edited.
			Name = Translation.Current["7x]QZj"];
			Title = Translation.Current["7x]QZj"];

			// The update interval is held as text in seconds so it can bind to a text box. It is
			// checked only in CanMoveToNextPage.
			UpdateInterval = "60";
			HelpTopic = WebTopics.HelpAddExchangeTimeline;
			IsAuthSuccess = false;
			TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
		}


		public DelegateCommand TestConnectionCommand { get; set; }

		public string UpdateInterval
		{
			get { return _updateInterval; }
			set
			{
				if (_updateInterval == value) return;
				_updateInterval = value;
				OnPropertyChanged("UpdateInterval");
			}
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title == value) return;
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		public bool ConnectionStatusVisible
		{
			get
			{
				return _connectionStatusVisible;
			}
			set
			{
				if (_connectionStatusVisible == value) return;
				_connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusVisible");
			}
		}

		public bool IsAuthSuccess
		{
			get
			{
				return _isAuthSuccess;
			}
			set
			{
				if (_isAuthSuccess == value) return;
				_isAuthSuccess = value;
				OnPropertyChanged("IsAuthSuccess");
			}
		}

		public Exception Error
		{
			get
			{
				return _error;
			}
			set
			{
				if (_error == value) return;
				_error = value;
				OnPropertyChanged("Error");
			}
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			// A null EditedTimeline means a new timeline, so the form keeps its defaults and no
			// connection test runs on load.
			if (State.EditedTimeline == null) return;

			Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["QsFGPK"] : State.EditedTimeline.DisplayName;
			// TotalSeconds is a double, so 60 seconds gives "60" and 90.5 seconds gives "90.5".
			// The latter fails the int check on save and is reset to "60".
			UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

			// The edited timeline must be an ExchangeCalendarTimeline, otherwise the cast throws.
			var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
			if (timeline.AccessToken != null)
			{
				_credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
			}

			// Set before the test, so from here on the refresh call receives false.
			_isViewLoaded = true;
			TestConnection();
		}

		/// <summary>
		/// async void: every exception is caught here, because none could reach a caller. Success
		/// only means both awaits completed without throwing. The calendar items fetched for today
		/// are discarded.
		/// </summary>
		private async void TestConnection()
		{
			Error = null;
			ConnectionStatusVisible = false;
			try
			{
				// Passes true only when the test runs before OnViewLoaded, for example from the
				// command. ConfigureAwait(false) means the code after it need not resume on the
				// captured context.
				await _authentication.RefreshTokenSilentlyAsync(!_isViewLoaded).ConfigureAwait(false);
				await _office365CalendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
				IsAuthSuccess = true;
			}
			catch (Exception ex)
			{
				Error = ex;
				ApplicationLog.WriteError(ex);
				IsAuthSuccess = false;
				ConnectionStatusVisible = true;
			}
		}

		public override System.Threading.Tasks.Task<bool> CanMoveToNextPage()
		{
			// The body runs through the dispatcher, so bound properties change on the UI thread.
			// Task.Run keeps the caller from blocking on that Invoke.
			return System.Threading.Tasks.Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
			{
				// Empty or non-integer input such as "abc" or "1.5" is silently replaced by the
				// default "60" rather than blocking the page.
				if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out int _))
				{
					UpdateInterval = "60";
				}

				// A failed save shows the connection status area and keeps the wizard on this
				// page.
				if (!TrySaveTimeline())
				{
					ConnectionStatusVisible = true;
					return false;
				}

				return true;
			}));
		}

		private int GetTimelineColor()
		{
			// An edited timeline keeps its own color. A new one gets the default RGB components
			// 89, 171, 227, packed into an int.
			if (State.EditedTimeline != null) return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
			var defaultColor = new[] { 89, 171, 227 };
			return (int)ColorHelper.RgbValuesToColor((byte)defaultColor[0], (byte)defaultColor[1], (byte)defaultColor[2]);
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// No following page exists. Together with IsLastPage, this makes the wizard finish
			// here.
			return null;
		}

		public override bool IsLastPage
		{
			get { return true; }
		}
	}
}
