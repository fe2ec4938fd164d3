/*
 * Marks a class or enum with the types it makes known: types listed directly, types returned by a
 * named public method of the marked type, or else the marked type itself, each tagged with a
 * ReflectionScope for filtering. GetKnownTypes resolves lazily and stores the result in _types, so
 * later calls reuse it.
 */
namespace CALREFEN.Common.Reflection
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, AllowMultiple = true)]
    public sealed class ReflectionKnownTypeAttribute : Attribute
    {
        // Lazy loading may be required because of Type resolving which may fail
        // if none of the currently loaded assemblies contains the Type.
        // That's why it holds _methodName to resolve the types later.
        private Type[] _types;
        private readonly string _methodName;


        /// <summary>
        /// Sets neither a type list nor a method name, so GetKnownTypes returns the target type
        /// itself, and Scope stays at the enum's zero value.
        /// </summary>
        public ReflectionKnownTypeAttribute()
        {
        }

        public ReflectionKnownTypeAttribute(params Type[] types)
            : this(ReflectionScope.All, types)
        {
        }

        public ReflectionKnownTypeAttribute(ReflectionScope scope, params Type[] types)
        {
            Scope = scope;
            _types = types;
        }

        public ReflectionKnownTypeAttribute(string methodName)
            : this(methodName, ReflectionScope.All)
        {
        }

        public ReflectionKnownTypeAttribute(string methodName, ReflectionScope scope)
        {
            _methodName = methodName;
            Scope = scope;
        }

        public ReflectionScope Scope { get; private set; }

        public Type[] GetKnownTypes(Type attributeTargetType = null)
        {
            // An empty explicit list counts as unset, so the fallbacks below still apply.
            if (_types != null && _types.Length > 0)
            {
                return _types;
            }
            if (!string.IsNullOrEmpty(_methodName) && attributeTargetType != null)
            {
                // Method call
                _types = ResolveTypes(attributeTargetType, _methodName);
            }
            // Example: a bare attribute on class Foo, queried with typeof(Foo), yields { Foo }.
            if (string.IsNullOrEmpty(_methodName) && attributeTargetType != null)
            {
                _types = new[] {attributeTargetType};
            }
            return _types ?? new Type[]
                   {
                   };
        }

        private static Type[] ResolveTypes(Type target, string methodName)
        {
            var method = target.GetMethod(methodName);
            // The Type passed as instance is ignored when the method is static; the method must
            // take no arguments. A result that is not a Type[] becomes an empty array.
            return (method.Invoke(target, null) as Type[]) ?? new Type[]
                                                              {
                                                              };
        }
    }
}
