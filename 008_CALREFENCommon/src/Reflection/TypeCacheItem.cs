/*
 * Caches reflection results for one type: its own custom attributes, the subset that are
 * ReflectionKnownTypeAttribute, and its interfaces. Both Resolve methods share one lock and check
 * a flag before doing any work. GetCustomAttribute resolves attributes on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace CALREFEN.Common.Reflection
{
    public class TypeCacheItem
    {
        private readonly object _lockObject = new object();

        public TypeCacheItem(Type type) : this(type, false) { }

        public TypeCacheItem(Type type, bool resolveCustomAttributes)
        {
            Type = type;

            if (resolveCustomAttributes)
                ResolveCustomAttributes();
        }

        public Type Type { get; private set; }

        public bool HasAttributesResolved { get; private set; }
        public bool HasInterfacesResolved { get; private set; }

        public ReadOnlyCollection<Attribute> CustomAttributes { get; private set; }
        public ReadOnlyCollection<ReflectionKnownTypeAttribute> KnownTypeAttributes { get; private set; }

        public ReadOnlyCollection<Type> Interfaces { get; private set; }

        public void ResolveCustomAttributes()
        {
            lock (_lockObject)
            {
                if (HasAttributesResolved)
                    return;

                try
                {
                    // false means attributes inherited from base types are left out.
                    var customAttributes = Type.GetCustomAttributes(false).OfType<Attribute>().ToList();

                    CustomAttributes = new ReadOnlyCollection<Attribute>(customAttributes);
                    KnownTypeAttributes = new ReadOnlyCollection<ReflectionKnownTypeAttribute>(customAttributes.OfType<ReflectionKnownTypeAttribute>().ToList());
                }
                catch (Exception)
                {
                    // If reading attributes throws, both lists are left empty and still marked
                    // resolved, so the read is not retried.
                    CustomAttributes = new ReadOnlyCollection<Attribute>(new List<Attribute>());
                    KnownTypeAttributes = new ReadOnlyCollection<ReflectionKnownTypeAttribute>(new List<ReflectionKnownTypeAttribute>());
                }

                HasAttributesResolved = true;
            }
        }

        public void ResolveInterfaces()
        {
            lock (_lockObject)
            {
                if (HasInterfacesResolved)
                    return;

                var toReturn = new List<Type>();

                // Abstract types and interfaces get an empty list; this path returns without
                // setting HasInterfacesResolved, so each later call repeats the check.
                if (Type.IsAbstract || Type.IsInterface)
                {
                    Interfaces = new ReadOnlyCollection<Type>(toReturn);
                    return;
                }

                Interfaces = (!Type.IsAbstract && !Type.IsInterface)
                    ? new ReadOnlyCollection<Type>(Type.GetInterfaces())
                    : new ReadOnlyCollection<Type>(new Type[0]);

                HasInterfacesResolved = true;
            }
        }

        public TType GetCustomAttribute<TType>() where TType : Attribute
        {
            // The flag is read without the lock, but ResolveCustomAttributes checks it again
            // inside. The result is the first attribute assignable to TType, or null if there is
            // none.
            if (!HasAttributesResolved)
                ResolveCustomAttributes();

            return CustomAttributes.OfType<TType>().FirstOrDefault();
        }

        public override string ToString()
        {
            // Example: "String (System.String)".
            return string.Format("{0} ({1})", Type.Name, Type.FullName);
        }
    }
}
