using System;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Specifies the protocol version for a specified service of an object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceProtocolVersionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceProtocolVersionAttribute"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        public ServiceProtocolVersionAttribute(int version)
        {
            ProtocolVersion = version;
        }

        /// <summary>
        /// Gets the service protocol version.
        /// </summary>
        /// <value>The service protocol version.</value>
        public int ProtocolVersion { get; private set; }

        /// <summary>
        /// Gets the service version of an <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The object containing the <see cref="ServiceProtocolVersionAttribute"/>.</param>
        /// <returns>Service version.</returns>
        /// <exception cref="InvalidOperationException">if the object doesn't have a <see cref="ServiceProtocolVersionAttribute"/>.</exception>
        public static int GetServiceVersion(object obj)
        {
            // inherit is false, so an attribute on a base class is not found and a derived type
            // without its own attribute throws.
            var attributes = obj.GetType().GetCustomAttributes(typeof(ServiceProtocolVersionAttribute), false);
            if (attributes.Length == 0)
            {
                throw new InvalidOperationException("Object-type does not have a ServiceProtocolVersion-attribute.");
            }

            // The attribute usage leaves AllowMultiple at its default of false, so at most one
            // instance exists and the first is the only one.
            var attribute = (ServiceProtocolVersionAttribute)attributes[0];
            return attribute.ProtocolVersion;

        }

        /// <summary>
        /// Gets the service version of an <see cref="Type"/>.
        /// </summary>
        /// <param name="type">The type containing the <see cref="ServiceProtocolVersionAttribute"/>.</param>
        /// <returns>Service version.</returns>
        /// <exception cref="InvalidOperationException">if the type doesn't have a <see cref="ServiceProtocolVersionAttribute"/>.</exception>
        public static int GetServiceVersion(Type type)
        {
            // Same lookup by type, for callers that have no instance; base class attributes are
            // again ignored.
            var attributes = type.GetCustomAttributes(typeof(ServiceProtocolVersionAttribute), false);
            if (attributes.Length == 0)
            {
                throw new InvalidOperationException("Object-type does not have a ServiceProtocolVersion-attribute.");
            }

            var attribute = (ServiceProtocolVersionAttribute)attributes[0];
            return attribute.ProtocolVersion;
        }
    }
}
