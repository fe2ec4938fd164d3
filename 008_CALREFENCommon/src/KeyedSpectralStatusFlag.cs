using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common
{
    /// <summary>
    /// Container class for spectral status flags flags.
    /// </summary>
    [Serializable]
    [DataContract]
    public class KeyedSpectralStatusFlag : ICloneable<KeyedSpectralStatusFlag>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public KeyedSpectralStatusFlag()
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">key referencing a spectral behaviour</param>
        public KeyedSpectralStatusFlag(SpectralOperationBehavior key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Gets or sets the key referencing a spectral behaviour.
        /// </summary>
        public SpectralOperationBehavior Key { get; set; }


        /// <summary>
        /// Gets or sets the behaviour identifier for serialization
        /// </summary>
        /// <value><see cref="SpectralOperationBehavior"/></value>
        [DataMember(Name = "Behaviour", Order = 0)]
        private string OperationBehaviourString
        {
            get
            {
                // Key is serialized by member name, not number, so renaming an enum member breaks
                // stored data while reordering values does not. A value without a name gives null.
                return Enum.GetName(typeof(SpectralOperationBehavior), this.Key);
            }
            set
            {
                // Parsing is case-insensitive and also accepts numeric text; an unknown name
                // throws ArgumentException.
                this.Key = (SpectralOperationBehavior)Enum.Parse(typeof(SpectralOperationBehavior), value, true);
            }
        }

        /// <summary>
        /// Gets or sets the status flags of the spectral behaviour.
        /// </summary>
        public SpectralStatusFlags Value { get; set; }

        /// <summary>
        /// Gets or sets the status flags for serialization
        /// </summary>
        /// <value><see cref="SpectralStatusFlags"/></value>
        [DataMember(Name = "StatusFlags", Order = 1)]
        private string StatusFlagMaskString
        {
            get
            {
                // Enum.Parse accepts the forms ToString produces, either a comma-separated name
                // list or a plain number.
                return this.Value.ToString();
            }
            set
            { 
                this.Value = (SpectralStatusFlags)Enum.Parse(typeof(SpectralStatusFlags), value, true);
            }
        }

        /// <summary>
        /// Makes a copy of this <see cref="KeyedSpectralStatusFlag" />.
        /// </summary>
        /// <returns>deep copy of this  <see cref="KeyedSpectralStatusFlag" /></returns>
        public KeyedSpectralStatusFlag Clone()
        {
            // A shallow copy is a full copy here because both properties hold enum values.
            return (KeyedSpectralStatusFlag)this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
