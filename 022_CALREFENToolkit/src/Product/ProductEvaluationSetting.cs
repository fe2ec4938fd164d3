using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Represents settings regarding evaluation requests.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.Global)]
    public class ProductEvaluationSetting : ProductPart
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductEvaluationSetting"/> class.
        /// </summary>
        public ProductEvaluationSetting()
        {
            // The collection is never null after either constructor, though the public setter can
            // still replace it with null.
            EvaluationDescriptions = new EvaluationDescriptionCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductEvaluationSetting"/> class with the provided <paramref name="calculationDescriptions"/>.
        /// </summary>
        /// <param name="calculationDescriptions">The calculation descriptions.</param>
        public ProductEvaluationSetting(IEnumerable<EvaluationDescription> calculationDescriptions)
        {
            // Passing a null sequence is handled, or not, by the ComponentCollection base
            // constructor.
            EvaluationDescriptions = new EvaluationDescriptionCollection(calculationDescriptions);
        }

        /// <summary>
        /// Gets or sets the calculation descriptions.
        /// </summary>
        /// <value>The calculation descriptions.</value>
        [XmlArray("EvaluationDescriptions")]
        [XmlArrayItem("EvaluationDescription")]
        [DataMember]
        public EvaluationDescriptionCollection EvaluationDescriptions { get; set; }
    }

    /// <summary>
    /// Collection of evaluation descriptions that can also be looked up by the ID of their result.
    /// </summary>
    public class EvaluationDescriptionCollection : ComponentCollection<EvaluationDescription>
    {
        public EvaluationDescriptionCollection()
        {

        }

        public EvaluationDescriptionCollection(IEnumerable<EvaluationDescription> calculationDescriptions) : base(calculationDescriptions)
        {
        }

        /// <summary>
        /// Lookup by result ID is a linear scan that returns the first match, or null when none
        /// matches; duplicate IDs are not rejected.
        /// </summary>
        public EvaluationDescription this[Guid resultID]
        {
            get
            {
                // Each description must have a non-null Result, or the scan throws before reaching
                // later items.
                return this.FirstOrDefault(description => description.Result.ResultID.Equals(resultID));
            }
        }
    }
}
