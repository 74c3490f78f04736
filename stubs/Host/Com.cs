// Stand-in for the host's COM helpers: a running-object table that the example and the tests
// fill, and a wrapper that reaches an object's members by reflection.
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int OperationUnavailable = unchecked((int)0x800401E3);
        private static readonly ConcurrentDictionary<string, object> RunningObjects = new();

        public static void RegisterActiveObject(string progId, object application)
        {
            if (application == null)
                RunningObjects.TryRemove(progId, out _);
            else
                RunningObjects[progId] = application;
        }

        /// <summary>
        /// Lookups read this process's table, which only RegisterActiveObject fills, rather than
        /// the Windows running object table that Marshal.GetActiveObject searches. A ProgID that is
        /// absent throws MK_E_UNAVAILABLE, as it does there.
        /// </summary>
        public static object GetActiveObject(string progId) =>
            RunningObjects.TryGetValue(progId, out var application)
                ? application
                : throw new COMException("Operation unavailable (0x800401E3 (MK_E_UNAVAILABLE))", OperationUnavailable);
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic GetReflectionDynamicWrapper(this object target) => new ReflectionDynamicWrapper(target);

        private class ReflectionDynamicWrapper : DynamicObject
        {
            private readonly object _target;

            public ReflectionDynamicWrapper(object target) => _target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = Invoke(binder.Name, BindingFlags.GetProperty, Array.Empty<object>());
                return true;
            }

            public override bool TrySetMember(SetMemberBinder binder, object value)
            {
                Invoke(binder.Name, BindingFlags.SetProperty, new[] { value });
                return true;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = Invoke(binder.Name, BindingFlags.InvokeMethod, args);
                return true;
            }

            private object Invoke(string name, BindingFlags flags, object[] args) =>
                _target.GetType().InvokeMember(name, flags | BindingFlags.Public | BindingFlags.Instance, null, _target, args);
        }
    }
}
