using System;
using System.Linq;

namespace CALREFEN.Common.Reflection
{
    /// <summary>
    ///     The reflection known type attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ReflectionKnownTypeAttribute : Attribute
    {
        /// <summary>
        /// This is not readonly, because GetKnownTypes caches the resolved list here.
        /// </summary>
        private Type[] _types;
        /// <summary>
        /// When set, this names a public static method on the target class that returns Type[].
        /// </summary>
        private readonly string _methodName;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReflectionKnownTypeAttribute" /> class.
        /// </summary>
        public ReflectionKnownTypeAttribute()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReflectionKnownTypeAttribute" /> class.
        /// </summary>
        /// <param name="types">
        ///     The types.
        /// </param>
        public ReflectionKnownTypeAttribute(params Type[] types)
            : this(ReflectionScope.All, types)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReflectionKnownTypeAttribute" /> class.
        /// </summary>
        /// <param name="scope">
        ///     The scope.
        /// </param>
        /// <param name="types">
        ///     The types.
        /// </param>
        public ReflectionKnownTypeAttribute(ReflectionScope scope, params Type[] types)
        {
            // The types are kept as given. An empty array counts as unset, so GetKnownTypes falls
            // back to the target type.
            Scope = scope;
            _types = types;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReflectionKnownTypeAttribute" /> class.
        /// </summary>
        /// <param name="methodName">
        ///     The method name.
        /// </param>
        public ReflectionKnownTypeAttribute(string methodName)
            : this(methodName, ReflectionScope.All)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ReflectionKnownTypeAttribute" /> class.
        /// </summary>
        /// <param name="methodName">
        ///     The method name.
        /// </param>
        /// <param name="scope">
        ///     The scope.
        /// </param>
        public ReflectionKnownTypeAttribute(string methodName, ReflectionScope scope)
        {
            _methodName = methodName;
            Scope = scope;
        }

        /// <summary>
        ///     Gets the scope.
        /// </summary>
        public ReflectionScope Scope
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets the known types.
        /// </summary>
        public Type[] GetKnownTypes(Type attributeTargetType = null)
        {
            // Explicit types, or types resolved on an earlier call, are returned as is, so the
            // lookup method runs at most once per attribute instance once it yields any types.
            if (_types != null && _types.Length > 0)
            {
                return _types;
            }

            if (!string.IsNullOrEmpty(_methodName) && attributeTargetType != null)
            {
                // If the method returns null or no types, _types stays empty and the method is
                // invoked again on the next call.
                _types = ResolveTypes(attributeTargetType, _methodName);
            }

            if (string.IsNullOrEmpty(_methodName) && attributeTargetType != null)
            {
                // With no types and no method name, the decorated class itself is the known type.
                _types = new[] { attributeTargetType };
            }

            // A call without a target type and with nothing cached gets an empty array, not null.
            return _types ?? new Type[0];
        }

        private static Type[] ResolveTypes(Type target, string methodName)
        {
            // Only public methods are found. The call passes the Type object as the instance,
            // which has effect only for static methods. A return value that is not Type[] becomes
            // an empty array.
            return target.GetMethod(methodName).Invoke(target, null) as Type[] ?? new Type[0];
        }
    }
}
