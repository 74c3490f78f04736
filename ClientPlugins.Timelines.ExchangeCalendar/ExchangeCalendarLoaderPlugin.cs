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
            var timelineType = new TimelineType(
                    pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => this.translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Name"))
                .WithAllowMultipleInstances(true);
            timelineTypeRegistry
                .RegisterTimelineFactory<ExchangeCalendarTimeline>(
                    "ManicTime/ExchangeCalendar",
                    () => new ExchangeCalendarTimeline(timelineType, typeName: "ManicTime/ExchangeCalendar", genericTypeName: NameTranslationKey, getDefaultDisplayName: t => t.TimelineType.GetDefaultDisplayName()));
            var activityFetcher = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();
            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>("ManicTime/ExchangeCalendar", () => new SingleGroupActivity());
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, activityFetcher);
            sourceTypeRegistry.RegisterSourceType(new SourceType(
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    () => this.translator.GetTranslation("TimelinePlugins.TimeCamp.SourceTypeGeneralName"),
                    priority: 7)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("pack://application:,,,/ClientPlugins.Timelines.ExchangeCalendar;component/ExchangeCalendar.util/assets/categoryEditorIcon32.png")
                .WithGetDescription(() => this.translator.GetTranslation("TimelinePlugins.TimeCamp.SourceDescription")));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }

        private readonly ITranslator translator;
    }
}
