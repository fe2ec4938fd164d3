/*
 * Base for proxies that hold one platform-specific implementation of T, fetched from
 * PlatformSpecificImplementationRegistry at construction. A lookup failure is only logged, so the
 * proxy still constructs; the NotSupportedException comes later, on the first read of
 * Implementation.
 */
using System;

namespace CALREFEN
{
    public abstract class PlatformSpecificImplementationProxyBase<T>
    {
        #region Constructors

        protected PlatformSpecificImplementationProxyBase()
        {
            try
            {
                // Get<T> may trigger lazy framework initialization and creates a new instance on
                // every call.
                Implementation = PlatformSpecificImplementationRegistry.Get<T>();
            }
            catch (Exception)
            {
                Common.Logging.Logger.Error($"Unable to instantiate implementation for requested interface \"{typeof(T).Name}\" on platform \"{PlatformSpecificImplementationRegistry.TargetPlatform}\"");
            }
        }

        #endregion

        #region Methods

        protected void EnsureImplementationNotNull()
        {
            if (_implementation == null)
            {
                throw new NotSupportedException($"No instance for the interface \"{typeof(T).Name}\" available for the current platform \"{PlatformSpecificImplementationRegistry.TargetPlatform}\"! Make sure to call CALREFEN.Framework.Initialize() to initialize platform specific implementations!");    
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every read checks for null first; derived classes can assign their own instance through
        /// the setter.
        /// </summary>
        protected T Implementation
        {
            get
            {
                EnsureImplementationNotNull();
                return _implementation;
            }
            set => _implementation = value;
        }

        #endregion

        #region Private fields

        private T _implementation;

        #endregion
    }
}
