/*
 * One spectrum as paired X and Y arrays.
 */
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    [DataContract(Name = "MeasurementResult", Namespace = RalsaRoAPIConstants.Namespace)]
    public class MeasurementResult
    {
        /// <summary>
        /// Arrays are stored as passed, with no null or length check, so XValues[i] matches
        /// YValues[i] only when the caller aligns them.
        /// </summary>
        public MeasurementResult(double[] xValues, double[] yValues)
        {
            XValues = xValues;
            YValues = yValues;
        }

        [DataMember(Name = "XValues")]
        public double[] XValues { get; private set; }

        [DataMember(Name = "YValues")]
        public double[] YValues { get; private set; }
    }
}
