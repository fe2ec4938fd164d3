/*
 * Diagnostic result for the measurement system: the current product and whether it is running.
 * Clone copies Id, Header, State and TimeStamp from the base plus both values.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class MeasurementSystemInfoDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            return new MeasurementSystemInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                CurrentProduct = CurrentProduct,
                IsRunning = IsRunning
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// May be null when no product is set.
        /// </summary>
        [DataMember]
        public string CurrentProduct { get; set; }

        [DataMember]
        public bool IsRunning { get; set; }

        #endregion
    }
}
