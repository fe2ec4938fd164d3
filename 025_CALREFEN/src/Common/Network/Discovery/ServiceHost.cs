using System.ServiceModel;

namespace CALREFEN.Common.Network.Discovery
{
    /// <summary>
    /// Service host exposing a typed singleton instance.
    /// </summary>
    public class ServiceHost<T> : ServiceHost
    {
        public ServiceHost() : base(typeof(T)) {}
        /// <summary>
        /// WCF uses this one instance for every call, and the service type must be marked
        /// InstanceContextMode.Single.
        /// </summary>
        public ServiceHost(T singleton) : base(singleton) { }

        /// <summary>
        /// Gets the singleton instance of the service host.
        /// </summary>
        public virtual T Singleton
        {
            // Yields default(T) for hosts built with the type constructor.
            get { return SingletonInstance == null ? default(T) : (T) SingletonInstance; }
        }
    }
}
