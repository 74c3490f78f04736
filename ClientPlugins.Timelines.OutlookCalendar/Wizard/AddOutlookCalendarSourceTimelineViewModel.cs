/*
 * Runs the single-page wizard for an Outlook calendar timeline. When the view loads, it lists
 * Outlook's calendar folders and ticks the ones the edited timeline already uses. Moving on writes
 * the ticked folders and the category choice to that timeline, or to a new one from the factory,
 * and then adds it to or updates it in the wizard state. Failures from Outlook, and an empty
 * choice, are set on Error, which shows them to the user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>The add-timeline wizard: choose Outlook's calendar folders, and whether to group by category.</summary>
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        /// <summary>
        /// Starting with an empty array keeps Calendars non-null, so saving before any folders load
        /// finds nothing chosen instead of throwing.
        /// </summary>
        private OutlookCalendarModelItem[] _calendars = new OutlookCalendarModelItem[0];
        private bool _useCategories;
        private Exception _error;

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
        {
            _timelineFactory = timelineFactory;
            Name = Translation.Current["ManicTime.Plugin.OutlookCalendar.Name"];
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
        }

        public OutlookCalendarModelItem[] Calendars
        {
            get => _calendars;
            set
            {
                _calendars = value;
                // There is no equality check here, so assigning even the same array raises the
                // change notification again.
                OnPropertyChanged("Calendars");
            }
        }

        public bool UseCategories
        {
            get => _useCategories;
            set
            {
                if (_useCategories == value) return;
                _useCategories = value;
                OnPropertyChanged("UseCategories");
            }
        }

        public Exception Error
        {
            get => _error;
            set
            {
                if (_error == value) return;
                _error = value;
                // The error is shown before the change is announced. Setting the same exception
                // again is skipped, so it is not shown twice.
                ViewHelper.ShowError(WindowHost, _error);
                OnPropertyChanged("Error");
            }
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
            // A new timeline starts with category grouping off, while an edited one keeps its
            // saved choice.
            UseCategories = timeline?.UseCategories ?? false;
            try
            {
                // Folders are matched to the timeline's calendars by folder Id. If Outlook cannot
                // be reached, the exception goes to Error and the list keeps its previous
                // contents, which on the first load is empty.
                Calendars = OutlookCalendarImporter.GetCalendarFolders().Select(folder => new OutlookCalendarModelItem
                {
                    OutlookCalendarFolder = folder,
                    IsChecked = timeline != null && timeline.OutlookCalendars.Any(c => c.OutlookCalendarId == folder.Id),
                }).ToArray();
            }
            catch (Exception e)
            {
                Error = e;
            }
        }

        /// <summary>
        /// Saving happens when the user advances, and a false result keeps them on this page.
        /// </summary>
        public override Task<bool> CanMoveToNextPage() => Task.FromResult(TrySaveTimeline());

        private bool TrySaveTimeline()
        {
            // With nothing ticked, the save is refused before the timeline is touched.
            var chosen = Calendars.Where(c => c.IsChecked).Select(c => c.OutlookCalendarFolder).ToArray();
            if (!chosen.Any())
            {
                Error = new ArgumentException("Choose at least one calendar to save");
                return false;
            }

            var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
            if (timeline == null)
            {
                timeline = (OutlookCalendarTimeline)_timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, "");
                timeline.SourceTypeName = OutlookCalendarLoaderPlugin.SourceTypeName;
            }
            // Colours are carried over by folder Id. A calendar that stays ticked keeps its
            // colour, a newly ticked one gets a fixed default colour, and an unticked one is
            // dropped. ToDictionary throws if the timeline holds the same Id twice.
            var colors = timeline.OutlookCalendars.ToDictionary(c => c.OutlookCalendarId, c => c.Color);
            timeline.OutlookCalendars = chosen.Select(folder => new OutlookCalendar
            {
                Name = folder.Name,
                OutlookCalendarId = folder.Id,
                Color = colors.TryGetValue(folder.Id, out var color) ? color : ColorHelper.RgbValuesToColor(89, 171, 227),
            }).ToList();
            timeline.UseCategories = UseCategories;

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
            return true;
        }

        /// <summary>
        /// Returning null and IsLastPage true make this the only page, so the save in
        /// CanMoveToNextPage ends the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;
    }
}
