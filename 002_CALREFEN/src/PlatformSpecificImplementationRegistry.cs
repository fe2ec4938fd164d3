/*
 * Static map from interfaces to the classes marked with TargetPlatformAttribute for the active
 * platform. Initialize stores the platform and appends every matching class found by
 * ReflectionCache. Get<T> then instantiates the first listed type assignable to T, calling
 * Framework.Initialize first when the framework is not yet initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;

namespace CALREFEN
{
    public static class PlatformSpecificImplementationRegistry
    {
        #region Methods

        public static void Initialize(TargetPlatform targetPlatform)
        {
            TargetPlatform = targetPlatform;
            var items = ReflectionCache.SearchCustomAttribute<TargetPlatformAttribute>();
            // Each call appends without clearing Types, so the list only grows.
            foreach (var x in items)
            {
                if (x.GetCustomAttribute<TargetPlatformAttribute>().TargetPlatform == TargetPlatform)
                {
                    Types.Add(x.Type);
                }
            }
        }

        internal static T Get<T>()
        {
            lock (SyncRoot)
            {
                if (!Framework.IsInitialized)
                {
                    Logger.Information("Lazy initialization of platformspecific implementation registry...");            
                    Framework.Initialize();
                }

                Type desiredType = typeof(T);
                // Order matters: when several matching classes implement T, the one found earliest
                // by the reflection scan wins.
                Type platformTypeToInstanciate = Types.FirstOrDefault(t => t == desiredType || desiredType.IsAssignableFrom(t));
                if (platformTypeToInstanciate == null)
                {
                    throw new PlatformNotSupportedException($"Unable to instantiate implementation for requested interface \"{typeof(T).Name}\" on platform \"{TargetPlatform}\"");
                }
                // Needs a public parameterless constructor; each call returns a fresh instance,
                // not a shared one.
                return (T)Activator.CreateInstance(platformTypeToInstanciate);
            }
        }

        #endregion

        #region Properties

        public static TargetPlatform TargetPlatform { get; private set; }

        #endregion

        #region Private fields

        private static readonly List<Type> Types = new List<Type>();
        private static readonly object SyncRoot = new object();

        #endregion
    }
}
