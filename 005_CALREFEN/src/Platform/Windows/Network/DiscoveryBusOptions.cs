namespace CALREFEN.Platform.Windows.Network
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration for discovery bus.
    /// </summary>
    public class DiscoveryBusOptions
    {
        /// <summary>
        /// The section name used in appsettings.json.
        /// </summary>
        public const string SectionName = "Discovery";

        /// <summary>
        /// Gets or sets the supported bindings as tuple.
        /// <br />item1 = ServiceContract
        /// <br />item2 = Address
        /// </summary>
        public List<(Type, string)> PublishedEndpoints { get; set; } = new List<(Type, string)>();
    }
}
