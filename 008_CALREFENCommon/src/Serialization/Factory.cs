/*
 * Looks up types, attributes and assemblies by name across every assembly loaded in the current
 * AppDomain, and creates instances by reflection. Each lookup calls
 * AppDomain.CurrentDomain.GetAssemblies() again on every call, so assemblies loaded later are
 * picked up. Where several assemblies match, the first one in that enumeration order wins. Several
 * lookups swallow exceptions and return null or an empty result instead of throwing. The static
 * constructor runs before first use and hooks AssemblyResolve, so from then on the domain can
 * satisfy a load request with an assembly it already holds under the same full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Common.Serialization
{
    public static class Factory
    {
        /// <summary>
        /// Starts as an empty dictionary in the static constructor and is otherwise reached only
        /// through the TypeCache property, whose setter swaps in any dictionary, null included.
        /// </summary>
        private static Dictionary<string, List<Type>> _typeCache;

        /// <summary>
        /// Runs once per AppDomain, before any member of Factory is first used, so the
        /// AssemblyResolve handler is registered exactly once.
        /// </summary>
        static Factory()
        {
            _typeCache = new Dictionary<string, List<Type>>();
            Initialize();
        }

        public static void ShutDown()
        {
        }

        /// <summary>
        /// Activator picks the constructor whose parameters fit args. A null type, no matching
        /// constructor, an abstract type or a constructor that throws all end in null rather than
        /// an exception.
        /// </summary>
        public static object CreateObject(Type type, params object[] args)
        {
            if (type == null) return null;

            try
            {
                return Activator.CreateInstance(type, args);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Resolves the name with GetType below, which ignores case and lets the first loaded
        /// assembly win, then hands the result to the Type overload, so an unknown name also yields
        /// null.
        /// </summary>
        public static object CreateObject(string typeName, params object[] args)
        {
            try
            {
                return CreateObject(GetType(typeName), args);
            }
            catch
            {
            }

            return null;
        }

        public static Assembly[] Assemblies => AppDomain.CurrentDomain.GetAssemblies();

        public static Dictionary<string, List<Type>> TypeCache
        {
            get
            {
                return _typeCache;
            }

            set
            {
                _typeCache = value;
            }
        }

        /// <summary>
        /// Compares only the simple assembly name, ignoring version and culture, and returns null
        /// when nothing by that name is loaded.
        /// </summary>
        public static Assembly GetAssembly(string assemblyName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(ass => ass.GetName().Name == assemblyName);
        }

        /// <summary>
        /// Asks each loaded assembly in turn with throwOnError false and ignoreCase true, so the
        /// name must be namespace-qualified but its casing may differ. The first assembly that
        /// knows it ends the loop, and an empty name or any exception gives null.
        /// </summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;

            Type t = null;
            try
            {
                foreach (var assemb in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = assemb.GetType(typeName, false, true);
                    if (t != null) break;
                }

                return t;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Collects every loadable type for which GetInterface(typeName) returns an interface. An
        /// empty name returns an empty array, and any exception is swallowed, so the caller always
        /// gets an array and never null.
        /// </summary>
        public static Type[] GetInterfaceTypes(string typeName)
        {
            var interfaceTypes = new List<Type>();
            if (string.IsNullOrEmpty(typeName)) return interfaceTypes.ToArray();

            try
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();

                // An assembly whose GetTypes throws contributes only the types it could load.
                interfaceTypes.AddRange
                (
                    assemblies.SelectMany
                    (
                        assembly => GetLoadableTypes(assembly),
                        (assembly, type) => new { assembly, type }
                    ).Select
                    (
                        b => new { b, interfaceType = b.type.GetInterface(typeName) }
                    ).Where
                    (
                        b => b.interfaceType != null
                    ).Select
                    (
                        b => b.b.type
                    )
                );

                return interfaceTypes.ToArray();
            }
            catch
            {
            }

            return interfaceTypes.ToArray();
        }

        /// <summary>
        /// Accepts only attribute types whose direct base is System.Attribute. Any other type,
        /// including an attribute derived from another attribute, returns null instead of an array.
        /// </summary>
        public static Type[] GetTypesByAttributeType(Type attributeType)
        {
            var types = new List<Type>();
            if (attributeType.BaseType.FullName != "System.Attribute") return null;

            foreach (var assemb in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Passing false matches only attributes declared on the type itself, not ones
                    // carried by a base class.
                    types.AddRange(
                        assemb.GetTypes()
                        .Select(type => new { type, atts = type.GetCustomAttributes(attributeType, false) })
                        .Where(b => b.atts.Length != 0)
                        .Select(b => b.type));
                }
                catch
                {
                    // An unreadable assembly is skipped and the scan goes on with the rest.
                    continue;
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// Returns the first type, in assembly order, whose first attribute of attributeType has a
        /// public property propertyName equal to propertyValue under object.Equals. So a boxed 3
        /// matches an int property holding 3 but not a long holding 3. Types whose attribute lacks
        /// the property are skipped, and no match gives null.
        /// </summary>
        public static Type GetTypeByAttributeType(Type attributeType, string propertyName, object propertyValue)
        {
            var gotIt = false;
            Type retVal = null;
            if (attributeType.BaseType.FullName != "System.Attribute") return null;

            foreach (var assemb in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var t in assemb.GetTypes()
                    .Select(type => new { type, atts = type.GetCustomAttributes(attributeType, false) })
                    .Where(b => b.atts.Length != 0)
                    .Select(b => new { b, propertyInfo = b.atts[0].GetType().GetProperty(propertyName) })
                    .Where(b => b.propertyInfo != null)
                    .Select(b => new { b, currentValue = b.propertyInfo.GetValue(b.b.atts[0], null) })
                    .Where(b => object.Equals(b.currentValue, propertyValue))
                    .Select(b => b.b.b.type))
                {
                    retVal = t;
                    gotIt = true;
                    break;
                }

                // Stops the outer scan as soon as the inner loop has taken a match, so later
                // assemblies are never searched.
                if (gotIt) break;
            }

            return retVal;
        }

        /// <summary>
        /// Same filter as the single-type lookup, but it keeps every match across all assemblies.
        /// An empty list means no match, while null means attributeType failed the System.Attribute
        /// check.
        /// </summary>
        public static List<Type> GetTypesByAttributeType(Type attributeType, string propertyName, object propertyValue)
        {
            var types = new List<Type>();
            if (attributeType.BaseType.FullName != "System.Attribute") return null;

            foreach (var assemb in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var t in assemb.GetTypes()
                    .Select(type => new { type, atts = type.GetCustomAttributes(attributeType, false) })
                    .Where(b => b.atts.Length != 0)
                    .Select(b => new { b, propertyInfo = b.atts[0].GetType().GetProperty(propertyName) })
                    .Where(b => b.propertyInfo != null)
                    .Select(b => new { b, currentValue = b.propertyInfo.GetValue(b.b.atts[0], null) })
                    .Where(b => object.Equals(b.currentValue, propertyValue))
                    .Select(b => b.b.b.type))
                {
                    types.Add(t);
                }
            }

            return types;
        }

        /// <summary>
        /// Same search as GetTypeByAttributeType, but returns the matching attribute instance
        /// itself: the first T on the first matching type, or null.
        /// </summary>
        public static T GetAttributeByAttributeType<T>(string propertyName, object propertyValue) where T : class
        {
            var gotIt = false;
            T retVal = null;
            if (typeof(T).BaseType.FullName != "System.Attribute") return null;

            foreach (var assemb in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var atts in assemb.GetTypes()
                    .Select(type => (T[])type.GetCustomAttributes(typeof(T), false))
                    .Where(atts => atts.Length != 0)
                    .Select(atts => new { atts, propertyInfo = atts[0].GetType().GetProperty(propertyName) })
                    .Where(b => b.propertyInfo != null)
                    .Select(b => new { b, currentValue = b.propertyInfo.GetValue(b.atts[0], null) })
                    .Where(b => object.Equals(b.currentValue, propertyValue))
                    .Select(b => b.b.atts))
                {
                    retVal = atts[0];
                    gotIt = true;
                    break;
                }

                if (gotIt) break;
            }

            return retVal;
        }

        /// <summary>
        /// Gathers every T instance declared directly on any type in any loaded assembly, so a type
        /// carrying T twice contributes two entries. An empty array means none were found.
        /// </summary>
        public static T[] GetAttributesByAttributeType<T>() where T : class
        {
            var types = new List<T>();
            if (typeof(T).BaseType.FullName != "System.Attribute") return null;

            foreach (Attribute[] atts in AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes(), (assembly, type) => (Attribute[])type.GetCustomAttributes(typeof(T), false)).Where(atts => atts.Length != 0))
            {
                types.AddRange(atts.OfType<T>());
            }

            return types.ToArray();
        }

        /// <summary>
        /// Returns the attributes declared on the type itself, since inherit is false, each cast to
        /// Attribute. A type without attributes yields an empty array.
        /// </summary>
        public static Attribute[] GetCustomAttributes(Type type)
        {
            var attributes = new List<Attribute>();

            var attArray = type.GetCustomAttributes(false);
            Converter<object, Attribute> gotCustomAttribute =
                delegate (object attribute) { return (Attribute)attribute; };
            var customAttributes = Array.ConvertAll<object, Attribute>(attArray, gotCustomAttribute);

            if (attArray.Length != 0)
            {
                attributes.AddRange(customAttributes);
            }

            return attributes.ToArray();
        }

        public static Version GetAssemblyVersion(string assemblyName)
        {
            var version = new Version("0.0.0.0");

            foreach (var assemblyInfo in AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetName()).Where(name => name.Name == assemblyName))
            {
                version = assemblyInfo.Version;
                break;
            }
            return version;
        }

        private static void Initialize()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Factory_AssemblyResolve;
        }

        /// <summary>
        /// Answers a failed load request with an assembly already in the domain whose full name
        /// matches exactly. Requests naming an .XmlSerializers assembly get null at once and are
        /// not searched for.
        /// </summary>
        private static Assembly Factory_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (string.IsNullOrEmpty(args.Name) || args.Name.Contains(".XmlSerializers,")) return null;

            Assembly result =
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.FullName == args.Name);

            return result;
        }

        /// <summary>
        /// Returns all types when GetTypes succeeds. On ReflectionTypeLoadException it keeps the
        /// types that did load, dropping the null slots left by the failures, and on any other
        /// exception it contributes nothing.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch
            {
                return Enumerable.Empty<Type>();
            }
        }
    }
}
