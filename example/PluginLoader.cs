/*
 * Hosts the plug-in assemblies outside the desktop app. The constructor puts the registries, a
 * translator that returns keys, settings and an IPE into one object builder. Load gives each part
 * its own PluginContext, then builds every [Plugin] class of that part so its constructor
 * registers into those same registries. Callers read the registries afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Example
{
    /// <summary>
    /// Loads the part assemblies as the host does: builds each [Plugin] class through the object
    /// builder, with a PluginContext for its part.
    /// </summary>
    public class PluginLoader
    {
        public ObjectBuilder Builder { get; } = new();
        public TimelineTypeRegistry Timelines { get; } = new();
        public SourceTypeRegistry SourceTypes { get; } = new();
        public string ContentRoot { get; }

        public PluginLoader(string contentRoot = null)
        {
            ContentRoot = contentRoot ?? Path.Combine(Path.GetTempPath(), "plugin-content");
            // One TimelineTypeRegistry is registered under three interfaces, so factories
            // registered through one interface can be used through the others.
            Builder.Add<ITimelineTypeRegistry>(Timelines);
            Builder.Add<ITimelineFactory>(Timelines);
            Builder.Add<ITimelineEntityFactory>(Timelines);
            Builder.Add<ISourceTypeRegistry>(SourceTypes);
            // Translations return their key unchanged, so displayed texts show resource keys.
            Builder.Add<ITranslator>(new KeyTranslator());
            Builder.Add(new GlobalAppSettings());
            Builder.Add<IPE>(new PlainPasswordProtection());
        }

        /// <summary>The part assemblies beside this program.</summary>
        public static IEnumerable<string> PartNames() =>
            Directory.GetFiles(AppContext.BaseDirectory, "*Plugins.*.dll").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n);

        /// <summary>
        /// ToList runs every load immediately instead of deferring the loads until the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<string> LoadAll() => PartNames().SelectMany(Load).ToList();

        /// <summary>Builds the [Plugin] classes of one part; says for each whether it loaded.</summary>
        public IEnumerable<string> Load(string partName)
        {
            var assembly = Assembly.Load(partName);
            // The context is added before the part's types are built, so constructors that take
            // PluginContext receive this part's folders. The content folder is created if it does
            // not exist yet.
            Builder.Add(new PluginContext
            {
                AssemblyDir = Path.GetDirectoryName(assembly.Location),
                ContentDir = Directory.CreateDirectory(Path.Combine(ContentRoot, partName)).FullName,
            });
            var results = new List<string>();
            foreach (var type in LoadableTypes(assembly).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
            {
                var name = $"{type.FullName} ({partName})";
                try
                {
                    Builder.Build(type);
                    results.Add("loaded " + name);
                }
                catch (Exception e)
                {
                    // Building through reflection wraps a constructor's exception in
                    // TargetInvocationException, so the inner message is reported. A failing class
                    // does not stop the rest of the part from loading.
                    results.Add($"{name} failed: {((e as TargetInvocationException)?.InnerException ?? e).Message}");
                }
            }
            return results;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                // When some types fail to load, the catch below returns the ones that did load,
                // dropping the null entries.
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types built on the Windows desktop runtime don't load here.
                return e.Types.Where(t => t != null);
            }
        }

        private class KeyTranslator : ITranslator
        {
            public string GetTranslation(string key) => key;
        }
    }
}
