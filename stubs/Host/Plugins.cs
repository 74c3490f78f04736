// Stand-in for the host's plug-in loading: the [Plugin] mark, the plug-in's context and the
// object builder that builds plug-ins with constructor injection and keeps what they register.
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public class PluginContext
    {
        public string AssemblyDir { get; set; }
        public string ContentDir { get; set; }
        public Spec.PluginSpec Spec { get; set; }
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
        void RegisterInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }

    /// <summary>
    /// Builds types through the widest public constructor it can fill and keeps one instance per type: the
    /// one registered, else the one built when first wanted.
    /// </summary>
    public class ObjectBuilder : IObjectBuilder, IServiceLocator, Plugins.IServiceRegistry
    {
        private readonly Dictionary<Type, object> _instances = new();
        private readonly List<(Type Type, object Instance)> _registered = new();

        public ObjectBuilder()
        {
            Add<IObjectBuilder>(this);
            Add<IServiceLocator>(this);
            Add<Plugins.IServiceRegistry>(this);
        }

        public void Add<T>(T instance) => _instances[typeof(T)] = instance;

        public void RegisterInstance<T>(T instance)
        {
            Add(instance);
            _registered.Add((typeof(T), instance));
        }

        /// <summary>Marks T as a single instance; as every type built is kept, it is built when first wanted.</summary>
        public void RegisterInstance<T>()
        {
        }

        /// <summary>What the plug-ins registered as T, in the order they registered it.</summary>
        public IEnumerable<T> GetAll<T>() => _registered.Where(r => r.Type == typeof(T)).Select(r => (T)r.Instance);

        public T Build<T>() => (T)Build(typeof(T));

        private bool CanBuild(Type type) =>
            _instances.ContainsKey(type) || (type.IsClass && !type.IsAbstract && type != typeof(string));

        public T GetInstance<T>() => Build<T>();

        public object Build(Type type)
        {
            if (_instances.TryGetValue(type, out var instance))
                return instance;
            if (type.IsInterface || type.IsAbstract)
                throw new InvalidOperationException($"Nothing is registered as {type.FullName}");
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanBuild(p.ParameterType)))
                ?? throw new InvalidOperationException($"No constructor of {type.FullName} can be built");
            instance = constructor.Invoke(constructor.GetParameters().Select(p => Build(p.ParameterType)).ToArray());
            _instances[type] = instance;
            return instance;
        }
    }
}
