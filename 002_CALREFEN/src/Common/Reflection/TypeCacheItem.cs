/*
 * Caches reflection results for one Type: its own custom attributes, the
 * ReflectionKnownTypeAttribute ones among them, and its interfaces. The Resolve methods fill these
 * collections under one lock and record completion in the HasAttributesResolved and
 * HasInterfacesResolved flags, so a resolved cache is not rebuilt; the collections are null until
 * resolved. The constructor can resolve attributes at once, and GetCustomAttribute resolves them
 * on demand and returns the first match or null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CALREFEN.Common.Reflection
{
    public class TypeCacheItem
    {
        readonly object _lockObject = new object();

        public TypeCacheItem(Type type)
            : this(type, false)
        {
        }

        /// <summary>
        /// When resolveCustomAttributes is false, attributes are read at their first use.
        /// </summary>
        public TypeCacheItem(Type type, bool resolveCustomAttributes)
        {
            Type = type;
            if (resolveCustomAttributes)
            {
                ResolveCustomAttributes();
            }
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
                {
                    return;
                }

                // GetCustomAttributes(false) skips inherited attributes. If reading them throws,
                // for example when an attribute type cannot be loaded, both collections become
                // empty and the type still counts as resolved, so it is not read again.
                try
                {
                    var attributes = Type.GetCustomAttributes(false)
                        .OfType<Attribute>()
                        .ToList();

                    CustomAttributes = new ReadOnlyCollection<Attribute>(attributes);
                    KnownTypeAttributes = new ReadOnlyCollection<ReflectionKnownTypeAttribute>(
                        attributes.OfType<ReflectionKnownTypeAttribute>().ToList());
                }
                catch (Exception)
                {
                    CustomAttributes = new ReadOnlyCollection<Attribute>(new System.Collections.Generic.List<Attribute>());
                    KnownTypeAttributes =
                        new ReadOnlyCollection<ReflectionKnownTypeAttribute>(
                            new System.Collections.Generic.List<ReflectionKnownTypeAttribute>());
                }

                HasAttributesResolved = true;
            }
        }

        public void ResolveInterfaces()
        {
            lock (_lockObject)
            {
                if (HasInterfacesResolved)
                {
                    return;
                }

                var empty = new System.Collections.Generic.List<Type>();
                // For abstract types and interfaces, Interfaces is an empty list and
                // HasInterfacesResolved stays false.
                if (Type.IsAbstract || Type.IsInterface)
                {
                    Interfaces = new ReadOnlyCollection<Type>(empty);
                    return;
                }

                var notAbstractOrInterface = !Type.IsAbstract && !Type.IsInterface;

                // GetInterfaces also returns interfaces inherited through base types and other
                // interfaces.
                Interfaces = notAbstractOrInterface
                    ? new ReadOnlyCollection<Type>(Type.GetInterfaces())
                    : new ReadOnlyCollection<Type>(new Type[0]);

                HasInterfacesResolved = true;
            }
        }

        /// <summary>
        /// The flag is checked outside the lock; ResolveCustomAttributes checks it again inside the
        /// lock, so concurrent first calls resolve only once.
        /// </summary>
        public TType GetCustomAttribute<TType>() where TType : Attribute
        {
            if (!HasAttributesResolved)
            {
                ResolveCustomAttributes();
            }

            return CustomAttributes.OfType<TType>().FirstOrDefault();
        }

        /// <summary>
        /// For typeof(string) this gives "String (System.String)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Type.Name, Type.FullName);
        }
    }
}
