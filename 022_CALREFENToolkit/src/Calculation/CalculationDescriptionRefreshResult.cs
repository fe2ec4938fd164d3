using System.ServiceModel;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Holds an updated calculation description together with the model check results.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CalculationDescriptionRefreshResult
    {
        /// <summary>
        /// Serialized as a data contract member. Both properties may be null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public CalculationDescription UpdatedDescription { get; set; }

        /// <summary>
        /// The model check results that go with UpdatedDescription.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ModelCheckResult[] ModelCheckResults { get; set; }
    }
}
