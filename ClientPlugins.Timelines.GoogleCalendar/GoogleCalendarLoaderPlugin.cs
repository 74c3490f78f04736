/*
 * Registers the Google Calendar source with the host while the plug-in is being constructed. The
 * importer and calendar service are registered as shared services, followed by the timeline type
 * with its timeline and entity factories. The source type is then registered with its help, icon
 * and texts, and the day view loader, activity fetcher and add-timeline wizard are all registered
 * under one type name. CalendarGroup and CalendarEvent are the plain shapes the service returns:
 * one group per calendar, holding its events converted from Google's Event.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Ioc;
using System;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Loads Google Calendar timelines and assigns implementations for plugin contracts.
    /// </summary>
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// Both names have the same value, so the timeline type and the source type registered
        /// below share one lookup key.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        private const string _pluginNameResourceKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            Finkit.ManicTime.Client.ActivityTimelines.ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            // Register GoogleCalendarImporter as a singleton
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            // The display name is a delegate, so the translator is asked each time the name is
            // needed rather than once here.
            TimelineType timelineType = new TimelineType(
                    pluginContext.Spec,
                    TimelineTypeName,
                    () => translator.GetTranslation(_pluginNameResourceKey))
                .WithAllowMultipleInstances(true);

            // A single service is created for every timeline of this type, and its token folder
            // lies under this part's content directory. The same instance is registered below.
            var service = new GoogleCalendarService(pluginContext.ContentDir);

            // Each call of the factory makes a new timeline with empty strings, and the timeline's
            // display name comes from the type's default name.
            timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(
                TimelineTypeName,
                () => new GoogleCalendarTimeline(timelineType, "", "", t => t.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);

            serviceRegistry.RegisterInstance<GoogleCalendarService>(service);

            // Activities loader used in day view
            var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            timelineTypeRegistry.RegisterTimelineEntityFactory<Finkit.ManicTime.Plugins.Activities.SingleGroupActivity>(
                TimelineTypeName,
                () => new Finkit.ManicTime.Plugins.Activities.SingleGroupActivity());

            sourceTypeRegistry.RegisterSourceType(
                new SourceType(
                        TimelineTypeName,
                        () => translator.GetTranslation("GoogleCalendar.SourceName"),
                        false)
                    .WithHelpTopic(Finkit.ManicTime.Common.WebTopics.HelpAddGoogleTimeline)
                    .WithIcon32Path("ClientPlugins/Timelines/GoogleCalendar/GoogleCalendarIcon32.png")
                    .WithGetDescription(() => translator.GetTranslation("GoogleCalendar.SourceDescription")));

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);

            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());

            // The locator's GetInstance is passed as a method group, so it is called each time a
            // wizard is wanted, not at registration.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
                    TimelineTypeName,
                    serviceLocator.GetInstance<ClientPlugins.Timelines.GoogleCalendar.Wizard.AddGoogleCalendarTimelineViewModel>);
        }
    }

    public class CalendarGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Color holds the packed value that ColorHelper.RgbValuesToColor produced from the
        /// calendar's hex colour.
        /// </summary>
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool IsAllDay { get; set; }

        /// <summary>
        /// A timed event carries Start.DateTime, while an all-day event carries only a "yyyy-MM-dd"
        /// Date. A null DateTime therefore marks an all-day event, whose dates are parsed to
        /// midnight with Kind Unspecified. An event with neither value makes ParseExact throw
        /// ArgumentNullException.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Google.Apis.Calendar.v3.Data.Event googleEvent)
        {
            return new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == null,
                StartTime = googleEvent.Start.DateTime ?? DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                EndTime = googleEvent.End.DateTime ?? DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            };
        }
    }
}
