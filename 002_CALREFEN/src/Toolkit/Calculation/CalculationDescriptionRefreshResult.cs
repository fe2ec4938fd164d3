/*
 * Carries the outcome of applying a calculation description: the description read back from the
 * calculation, plus any model check results it produced.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    [DataContract]
    public class CalculationDescriptionRefreshResult
    {
        [DataMember]
        public CalculationDescription UpdatedDescription { get; set; }

        [DataMember]
        public ModelCheckResult[] ModelCheckResults { get; set; }
    }
}
