using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Arguments for system events.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class SystemEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEventArgs" /> class.
        /// </summary>
        /// <param name="systemEvent">The system event.</param>
        public SystemEventArgs(SystemEvent systemEvent)
        {
            // The event is set once here; the protected setter lets only derived classes change
            // it.
            SystemEvent = systemEvent;
        }

        /// <summary>
        /// System event.
        /// </summary>
        [DataMember]
        public SystemEvent SystemEvent { get; protected set; }
    }
}
