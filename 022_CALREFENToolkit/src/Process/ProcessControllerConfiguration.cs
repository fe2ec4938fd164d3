using System;
using System.Diagnostics.CodeAnalysis;
using CALREFEN.Toolkit.Configuration;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// Configuration class for RecipeController classes
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Naming",
        "CA1720:IdentifiersShouldNotContainTypeNamesRule", MessageId = "int",
        Justification = "Value is not a type name, TypeNameRule should be fixed")]
    public abstract class ProcessControllerConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sourceID">SourceID of the ProcessControllerConfiguration.</param>
        protected ProcessControllerConfiguration(Guid sourceID)
            : base(sourceID)
        {
        }

        
        /// <summary>
        /// DisplayName of the RecipeController (will be shown on the screen)
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Description of the RecipeController (shown as a tooltip)
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Name of the recently used product.
        /// </summary>
        [DataMember]
        public string RecentProductName { get; set; }
    }
}
