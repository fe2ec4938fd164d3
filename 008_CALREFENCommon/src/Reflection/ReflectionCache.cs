using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Reflection
{
    /// <summary>
    /// Cache for assemblies and their types to avoid excessive resolving during reflection iterations.
    /// </summary>
    public static class ReflectionCache
    {
        /// <summary>
        /// Contains the reflection cache.
        /// </summary>
        /// <remarks>The key is the <see cref="Assembly"/> the types belongs to,
        /// the value is the <see cref="TypeCache"/> containing the actual types of the <see cref="Assembly"/>.</remarks>
        private static readonly Dictionary<Assembly, TypeCache> Cache = new Dictionary<Assembly, TypeCache>();

        /// <summary>
        /// Name of the static method a type can expose to supply known types through
        /// ReflectionKnownTypeAttribute.
        /// </summary>
        public const string GetKnownTypesMethodName = "GetKnownTypes";

        /// <summary>
        /// When an assembly named "CALREFEN" is loaded, its CheckIsInitialized is invoked before
        /// any lookup; without that assembly the check is skipped.
        /// </summary>
        private static void CheckFrameworkIsInitialized()
        {
            var framework = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == "CALREFEN");
            if (framework == null)
            {
                return; // no framework module, hence don't need to initialize.
            }
            var type = framework.GetType("CALREFEN.Framework");
            var method = type?.GetMethod("CheckIsInitialized");
            if (method == null)
            {
                // The assembly is present but lacks the expected type or method, which is treated
                // as an error rather than skipped.
                throw new MissingMemberException("CALREFEN.Framework.CheckIsInitialized() not found.");
            }
            method.Invoke(null, null);
        }

        /// <summary>
        /// Returns all known types which are annotated with the specified attribute.
        /// </summary>
        /// <typeparam name="TType">The type of the attribute.</typeparam>
        /// <returns>All types being annotated with the specified attribute.</returns>
        public static TypeCache SearchCustomAttribute<TType>() where TType : Attribute
        {
            // Each search returns a new TypeCache snapshot of the matching items taken under the
            // lock.
            CheckFrameworkIsInitialized();
            lock (Cache)
            {
                IList<TypeCacheItem> list = new List<TypeCacheItem>();

                foreach (var type in Cache.Values.SelectMany(x => x))
                {
                    // Attributes are resolved lazily on first search and the result is kept on the
                    // item for later searches.
                    if (!type.HasAttributesResolved)
                    {
                        type.ResolveCustomAttributes();
                    }
                    if (type.CustomAttributes.OfType<TType>().Any())
                    {
                        list.Add(type);
                    }
                }

                return new TypeCache(list);
            }
        }

        /// <summary>
        /// Returns all known types which are annotated with the <see cref="ReflectionKnownTypeAttribute"/>.
        /// </summary>
        /// <returns>All types being annotated with the <see cref="ReflectionKnownTypeAttribute"/>.</returns>
        public static TypeCache SearchKnownTypeAttribute()
        {
            CheckFrameworkIsInitialized();
            lock (Cache)
            {
                List<TypeCacheItem> list = new List<TypeCacheItem>();

                foreach (var type in Cache.Values.SelectMany(x => x))
                {
                    if (!type.HasAttributesResolved)
                    {
                        type.ResolveCustomAttributes();
                    }
                    if (type.KnownTypeAttributes.Any())
                    {
                        list.Add(type);
                    }
                }
                return new TypeCache(list);
            }
        }

        public static TypeCache SearchInterface<T>() where T : class
        {
            CheckFrameworkIsInitialized();
            lock (Cache)
            {
                List<TypeCacheItem> list = new List<TypeCacheItem>();
                var targetType = typeof(T);
                foreach (var type in Cache.Values.SelectMany(x => x))
                {
                    // Interfaces are resolved lazily on first search and kept on the item.
                    if (!type.HasInterfacesResolved)
                    {
                        type.ResolveInterfaces();
                    }
                    // Only exact interface equality matches; open generic definitions do not match
                    // their constructed forms.
                    if (type.Interfaces.Any(targetInterface => targetInterface == targetType))
                    {
                        list.Add(type);
                    }
                }
                return new TypeCache(list);
            }
        }

        /// <summary>
        /// An attribute is taken when its scope shares at least one flag with the requested scope;
        /// the set removes duplicates across attributes.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(ReflectionScope scope)
        {
            var knownTypes = SearchKnownTypeAttribute();
            HashSet<Type> types = new HashSet<Type>();
            foreach (var type in knownTypes)
            {
                foreach (var attribute in type.KnownTypeAttributes)
                {
                    if ((attribute.Scope & scope) != 0)
                    {
                        types.AddRange(attribute.GetKnownTypes(type.Type));
                    }
                }
            }
            return types.ToArray();
        }

        /// <summary>
        /// The provider argument is not consulted; all known types of every scope are returned.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            var knownTypes = SearchKnownTypeAttribute();
            HashSet<Type> types = new HashSet<Type>();
            foreach (var type in knownTypes)
            {
                foreach (var attribute in type.KnownTypeAttributes)
                {
                    types.AddRange(attribute.GetKnownTypes(type.Type));
                }
            }
            return types.ToArray();
        }

        /// <summary>
        /// Returns all types known.
        /// </summary>
        /// <returns>All types known.</returns>
        /// <remarks>The returned collection represents a snapshot taken while iteration.</remarks>
        public static IEnumerable<Type> GetTypes()
        {
            CheckFrameworkIsInitialized();
            lock (Cache)
            {
                foreach (var TypeCacheItem in Cache.Values.SelectMany(x => x))
                {
                    yield return TypeCacheItem.Type;
                }
            }
        }

        /// <summary>
        /// Compares by full name, so a second load of the same assembly identity counts as
        /// contained.
        /// </summary>
        internal static bool Contains(Assembly assembly)
        {
            lock (Cache)
            {
                return Cache.Keys.Any(x => x.FullName.Equals(assembly.FullName));
            }
        }

        /// <summary>
        /// The lock is released while types are loaded; two concurrent adds of the same assembly
        /// may both pass the check and the second Cache.Add then throws, which is logged as a
        /// warning.
        /// </summary>
        internal static void Add(Assembly assembly)
        {
            lock (Cache)
            {
                if (Cache.ContainsKey(assembly))
                {
                    return;
                }
            }
            Logger.Trace("CALREFEN", "Adding assembly \"" + assembly.Location + "\".");
            try
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException typeLoadException)
                {
                    // Types that failed to load come back as null and are dropped, so partially
                    // loadable assemblies still contribute their valid types.
                    types = typeLoadException.Types.Where(t => t != null).ToArray();
                }

                lock (Cache)
                {
                    Cache.Add(assembly,
                              new TypeCache(
                                  types.Select(x => new TypeCacheItem(x)).ToList()));
                }
                Logger.Trace("CALREFEN", string.Format("Added {0} types for assembly \"{1}\".", types.Length, assembly.Location));
            }
            catch (Exception exception)
            {
                Logger.Warning("CALREFEN", "Adding assembly failed with exception:\r\n" + exception.GetWellFormatedExceptionTree());
            }
        }
    }
}
