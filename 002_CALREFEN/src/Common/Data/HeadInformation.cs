using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Carries a head's name and serial number, with a copy method.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HeadInformation : IBaseInformation, ICloneable<HeadInformation>
    {
        #region Known Properties

        /// <summary>
        ///     Name of module
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("Name", "Name", "General", "")]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        ///     Serial number of module
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("SerialNumber", "SerialNumber", "General", "")]
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Both members are strings, so this memberwise copy is already independent of the source.
        /// </summary>
        public HeadInformation Clone()
        {
            HeadInformation clonedHeadInformation = new HeadInformation
            {
                Name = Name,
                SerialNumber = SerialNumber,
            };

            return clonedHeadInformation;
        }

        /// <summary>
        /// Explicit non-generic Clone forwards to the typed one so both return the same copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
    }
}
