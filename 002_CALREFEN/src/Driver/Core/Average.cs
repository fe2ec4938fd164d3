using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    ///     Type for averaging values
    /// </summary>
    [DataContract]
    public class Average
    {
        [DataMember]
        private readonly Property _property;

        /// <summary>
        ///     Minimum
        /// </summary>
        public uint Min
        {
            // MinValue and MaxValue are set by the value constructor. A Property passed in without
            // them makes .Value throw.
            get { return (uint) _property.MinValue.Value; }
        }

        /// <summary>
        ///     Maximum
        /// </summary>
        public uint Max
        {
            get { return (uint) _property.MaxValue.Value; }
        }

        /// <inheritdoc />
        public uint Value
        {
            // The cast assumes the Property holds a uint; the value constructor guarantees this.
            get { return (uint) _property.Value; }
            set { _property.Value = value; }
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="entityProperty">property</param>
        public Average(Property entityProperty)
        {
            _property = entityProperty;
        }

        /// <inherit />
        public Average() : this(0, 1, 100)
        {
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="min">minimum</param>
        /// <param name="max">maximum</param>
        public Average(uint value, uint min, uint max)
        {
            // The Property name is fixed to "Average", so every instance made here has the same
            // name.
            _property = new Property(nameof(Average), typeof(uint), value)
            {
                MinValue = min,
                MaxValue = max,
                DisplayName = nameof(PropertyHandling.AverageMeasParameter)
            };
        }

        /// <summary>
        ///     Create a deep copy of an instance
        /// </summary>
        /// <returns>A clone of the Average object</returns>
        public Average Clone()
        {
            // A new Property is built from the current value and limits, so changing the copy
            // leaves this instance untouched. The DisplayName is reset to the default.
            return new Average(Value, Min, Max);
        }

        /// <inherit />
        public override string ToString()
        {
            return $"{Value}";
        }
    }
}
