// Stand-in for the host's timelines: timelines and their types, activities and groups, and the
// registries where plug-ins register timeline types, day view loaders and activity fetchers.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.Spec;

namespace Finkit.ManicTime.Shared.Plugins.Spec
{
    public class PluginSpec
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string AdditionalData { get; set; }
        public Group Group { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int priority)
        {
        }

        public SourceType(string name, Func<string> getDisplayName, bool isHidden)
        {
        }

        public SourceType WithHelpTopic(string helpTopic) => this;

        public SourceType WithIcon32Path(string icon32Path) => this;

        public SourceType WithGetDescription(Func<string> getDescription) => this;
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getDefaultDisplayName;

        public TimelineType(PluginSpec spec, string typeName, Func<string> getDefaultDisplayName)
        {
            TypeName = typeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public string TypeName { get; }

        public string GetDefaultDisplayName() => _getDefaultDisplayName();

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances) => this;
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TimelineKey { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }
        public Dictionary<string, object> Properties { get; } = new();

        private string _displayName;

        public string DisplayName
        {
            get => _displayName ?? _getDefaultDisplayName(this);
            set => _displayName = value;
        }

        protected T GetPropertyValueOrDefault<T>(string name) =>
            Properties.TryGetValue(name, out var value) && value is T typed ? typed : default;
    }

    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string sourceAddress);
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createActivity) where T : Activity;
    }

    /// <summary>
    /// Keeps the timeline factories and activity factories that plug-ins register,
    /// and makes timelines and their entities from them.
    /// </summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, Plugins.ITimelineEntityFactory
    {
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<string, Func<Activity>> ActivityFactories { get; } = new();

        public void RegisterTimeline(TimelineType timelineType)
        {
        }

        public void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline =>
            TimelineFactories[typeName] = createTimeline;

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createActivity) where T : Activity =>
            ActivityFactories[typeName] = createActivity;

        public Timeline Create(string typeName, string sourceAddress)
        {
            if (!TimelineFactories.TryGetValue(typeName, out var createTimeline))
                throw new KeyNotFoundException($"No timeline factory is registered for {typeName}");
            var timeline = createTimeline();
            timeline.SourceAddress = sourceAddress;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : class =>
            typeof(T) == typeof(Activity) ? (T)(object)ActivityFactories[timeline.TimelineType.TypeName]() : Activator.CreateInstance<T>();
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
        }

        public IEnumerable<Activity> Activities { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    using Finkit.ManicTime.Client.Plugins;
    using Finkit.ManicTime.Client.Views.DayView;
    using Finkit.ManicTime.Plugins;

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel);
    }

    /// <summary>Keeps the loaders, fetchers and wizards registered for the source types.</summary>
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterSourceType(SourceType sourceType)
        {
        }

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader) =>
            DayViewLoaders[sourceTypeName] = dayViewLoader;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher) =>
            ActivityFetchers[sourceTypeName] = activityFetcher;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel) =>
            AddTimelineViewModelFactories[sourceTypeName] = createViewModel;
    }
}
