/*
 * Resolves a plug-in kind and type name to one of the composable types discovered at construction,
 * and falls back to a type of kind Unknown when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Composables
{
    public class ComposableTypeProvider : IComposableTypeProvider
    {
        private readonly List<IComposableType> _types;

        public ComposableTypeProvider()
        {
            // Every type carrying ComposableTypeAttribute in the reflection cache is scanned once,
            // here, and kept for the provider's lifetime.
            _types = ReflectionCache.SearchCustomAttribute<ComposableTypeAttribute>().Select(x => ComposableReflector.GetComposableType(x.Type)).ToList();
        }

        public IComposableType GetType(ComposableKind kind, string name)
        {
            foreach (var type in _types)
            {
                if (type.Kind.Equals(kind))
                {
                    // For kind Unknown the name is ignored and the first Unknown type wins.
                    if (kind == ComposableKind.Unknown)
                    {
                        return type;
                    }

                    // For any other kind, the first type of that kind wins if its name or one of
                    // its compatible names equals the requested name, in discovery order.
                    if (type.Name.Equals(name))
                    {
                        return type;
                    }

                    if (type.CompatibleNames != null)
                    {
                        if (type.CompatibleNames.Contains(name))
                        {
                            return type;
                        }
                    }
                }
            }

            if (kind == ComposableKind.Unknown)
            {
                return null;
            }

            // Example: a request whose name matches nothing retries as Unknown, which returns the
            // first Unknown type or null. The recursion stops there, because Unknown never
            // recurses again.
            return GetType(ComposableKind.Unknown, name);
        }

        public IComposableType[] GetTypes()
        {
            return _types.ToArray();
        }

        public IComposableType[] GetTypes(ComposableKind kind)
        {
            return _types.Where(x => x.Kind == kind).ToArray();
        }

        public IComposableType[] GetTypes(string name)
        {
            return _types.Where(x => x.Name.Equals(name) || (x.CompatibleNames != null && x.CompatibleNames.Contains(name))).ToArray();
        }
    }
}
