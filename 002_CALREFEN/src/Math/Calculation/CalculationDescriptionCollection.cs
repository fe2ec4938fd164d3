using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// A collection of calculation descriptions.
    /// </summary>
    [CollectionDataContract]
    public class CalculationDescriptionCollection : ComponentCollection<CalculationDescription>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationDescriptionCollection"/> class.
        /// </summary>
        public CalculationDescriptionCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationDescriptionCollection"/> class.
        /// </summary>
        /// <param name="calculationDescriptions">The collection of calculation descriptions to fill this instance.</param>
        public CalculationDescriptionCollection(IEnumerable<CalculationDescription> calculationDescriptions)
            : base(calculationDescriptions)
        {
        }

        /// <summary>
        /// Gets the element with the specified type.
        /// </summary>
        /// <value>
        /// The <see cref="CalculationDescription"/>.
        /// </value>
        /// <param name="type">The calculation type.</param>
        /// <returns></returns>
        public CalculationDescription this[string type]
        {
            get
            {
                // Lookup is by CalculationType, so the first description wins when several share a
                // type; a description with a null type throws here.
                return this.FirstOrDefault(description => description.CalculationType.Equals(type));
            }
        }
    }
}
