/*
 * Registers the calendar timeline with the host while the plugin is being constructed. It
 * registers a timeline type that allows several instances and a factory producing
 * ExchangeCalendarTimeline objects. It also registers the Office 365 credential, authentication
 * and calendar services, and an entity factory for single-group activities. Finally it registers a
 * source type with its day view loader, add-timeline view model factory and activity fetcher. The
 * timeline type and the source type are registered under the same name string from
 * ExchangeCalendarLoaderPluginConstants.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Client.Views.DayView;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            this.translator = translator;
            // The display name is a lambda, so the translation is looked up each time it is needed
            // rather than once here.
            var timelineType = new TimelineType(
                    pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => this.translator.GetTranslation(NameTranslationKey))
                .WithAllowMultipleInstances(true);
            // Each new timeline gets the shared timelineType, and its default display name is that
            // type's default.
            timelineTypeRegistry
                .RegisterTimelineFactory<ExchangeCalendarTimeline>(
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => new ExchangeCalendarTimeline(timelineType, typeName: ExchangeCalendarLoaderPluginConstants.TimelineTypeName, genericTypeName: NameTranslationKey, getDefaultDisplayName: t => t.TimelineType.GetDefaultDisplayName()));
            // Built once here, and this single instance is handed to RegisterDayViewLoader below.
            var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();
            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, dayViewLoader);
            sourceTypeRegistry.RegisterSourceType(new SourceType(
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    () => this.translator.GetTranslation("TimelinePlugins.TimeCamp.SourceTypeGeneralName"),
                    priority: 7)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("pack://application:,,,/ClientPlugins.Timelines.ExchangeCalendar;component/ExchangeCalendar.util/assets/categoryEditorIcon32.png")
                .WithGetDescription(() => this.translator.GetTranslation("TimelinePlugins.TimeCamp.SourceDescription")));
            // A method group is passed, not a resolved object, so a view model is obtained from
            // the service locator each time the factory is called.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }

        /// <summary>
        /// Kept as a field because the registered lambdas call it later, after the constructor has
        /// returned.
        /// </summary>
        private readonly ITranslator translator;
    }
}
