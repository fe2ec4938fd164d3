/*
 * Reports how an automatic integration time run ended for one measurement unit: the per-channel
 * results, a three-state success flag and an error message, all serializable as a data contract.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [DataContract(Name = "AutoIntegrationTimeFinishedEventArgs")]
    [ReflectionKnownType]
    public class AutoIntegrationTimeFinishedEventArgs : EventArgs
    {
        [DataMember(Name = "Results")]
        public AutoIntegrationTimeAtomicResult[] Results { get; set; }

        [DataMember(Name = "MeasurementUnitName")]
        public string MeasurementUnitName { get; set; }

        [DataMember(Name = "Success")]
        public bool? Success { get; set; }

        [DataMember(Name = "ErrorMessage")]
        public string ErrorMessage { get; set; }

        public AutoIntegrationTimeFinishedEventArgs(string measurementUnitName, Exception exception)
        {
            MeasurementUnitName = measurementUnitName;
            // Cancellation gives null, no exception gives true, and any other exception gives
            // false; for example, a TaskCanceledException derives from OperationCanceledException
            // and so gives null.
            Success = exception is OperationCanceledException ? (bool?)null : exception == null;
            // ErrorMessage is also filled on cancellation; GetBaseException reaches the innermost
            // cause, so its message is the one kept.
            if (exception != null)
                ErrorMessage = exception.GetBaseException().Message;
        }

        public AutoIntegrationTimeFinishedEventArgs() { }
    }
}
