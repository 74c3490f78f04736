/*
 * Registers the Outlook calendar timeline type and source type with the host, and all of the work
 * runs in the constructor. The timeline type, its timeline factory and its entity factory are
 * keyed by the timeline type name. The activity fetcher, day view loader, add-timeline wizard
 * factory and source type description are keyed by the source type name, which holds the same
 * string. Display names and descriptions are passed as lambdas, so the translation is looked up
 * each time the host asks for it rather than once at registration.
 */
using System.Collections.Concurrent;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Plugins.Spec;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator _translate;

        /// <summary>
        /// Translation key used for both the timeline type and source type display names, so both
        /// show the same localized text.
        /// </summary>
        private const string
            ManicTimePluginOutlookCalendarName = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// Holds the same string as TimelineTypeName, so registrations keyed by either name refer
        /// to one identifier.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";

        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            _translate = translator;

            // Register timeline type
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName,
                () => _translate.GetTranslation(ManicTimePluginOutlookCalendarName)
            ).WithAllowMultipleInstances(false);
            // The timelineType object registered here is captured by the factory below, so every
            // timeline it creates refers to this same instance.
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // The factory passes null as the generic type name and takes the display name from the
            // timeline's own type default.
            timelineTypeRegistry.RegisterTimelineFactory(
                TimelineTypeName,
                () => new OutlookCalendarTimeline(
                    timelineType,
                    TimelineTypeName,
                    null,
                    timeline => timeline.TimelineType.GetDefaultDisplayName()));

            // Register views loaders
            var outlookCalendarDayViewLoader =
                objectBuilder.Build<OutlookCalendarDayViewLoader>();

            // Register activty fetcher
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName,
                objectBuilder.Build<OutlookCalendarActivityFetcher>());
            // The day view loader built above is a single object, and that one instance is
            // registered for the source type.
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, outlookCalendarDayViewLoader);

            // Passed as a method group, so the locator is queried each time the factory is invoked
            // rather than once here.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
                SourceTypeName,
                serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);

            // Register source type
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(
                    SourceTypeName,
                    () => _translate.GetTranslation(ManicTimePluginOutlookCalendarName),
                    164
                ).WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .WithIcon32Path("pack://application:,,,/ClientPlugins.Timelines.OutlookCalendar;component/Images/Icon32.png")
                    .WithGetDescription(() => _translate.GetTranslation("ManicTime.Plugin.OutlookCalendar.Description"))
            );

            // Entities created for this timeline type are SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory(
                TimelineTypeName,
                () => new SingleGroupActivity());
        }
    }
}
