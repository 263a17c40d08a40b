// Stand-in for SRDebugger (SRDebugger, SRDebugger.Internal, SRF.Service): plain stand-in, no panel; the options
// registry keeps the containers the game registers and the option attributes are markers.
using System;
using System.Collections.Generic;

namespace SRDebugger
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IncrementAttribute : Attribute
    {
        public IncrementAttribute(double increment) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NumberRangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are ignored here; SRDebugger's NumberRangeAttribute keeps them in its Min
        /// and Max fields.
        /// </summary>
        public NumberRangeAttribute(double min, double max) { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class SortAttribute : Attribute
    {
        public SortAttribute(int priority) { }
    }
}

namespace SRDebugger.Internal
{
    public class InternalOptionsRegistry
    {
        public readonly List<object> Containers = new List<object>();
        public void AddOptionContainer(object obj) { if (!Containers.Contains(obj)) Containers.Add(obj); }
    }
}

namespace SRF.Service
{
    public static class SRServiceManager
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        static SRServiceManager() { UnityEngine.Engine.OnReset += services.Clear; }

        public static T GetService<T>() where T : class, new()
        {
            if (!services.TryGetValue(typeof(T), out var s)) services[typeof(T)] = s = new T();
            return (T)s;
        }
    }
}
