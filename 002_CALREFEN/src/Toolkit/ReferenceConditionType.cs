using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Reference measurement flags.
    /// </summary>
    [Flags]
    [DataContract]
    public enum ReferenceConditionType
    {
        /// <summary>
        /// External blank or black reference.
        /// </summary>
        ExternalBlankOrBlack = 0x1,
        /// <summary>
        /// External white reference.
        /// </summary>
        ExternalWhite = 0x2,
        /// <summary>
        /// Internal
        /// </summary>
        Internal = 0x4,
        /// <summary>
        /// External
        /// </summary>
        ExternalAny = ExternalBlankOrBlack | ExternalWhite,
        /// <summary>
        /// No Filter. All reference readings are matching.
        /// </summary>
        Any = ExternalBlankOrBlack | ExternalWhite | Internal,
    }
}
