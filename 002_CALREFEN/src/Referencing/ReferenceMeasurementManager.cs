/*
 * Defines the serializable event payloads for reference measurement work: a spectrum update tagged
 * with its process controller, per channel and range integration times collected into a finished
 * event that also reports success, cancellation or error, and a notice that a reference result was
 * updated or loaded. The data contract names fix the serialized member names, so renaming a
 * property leaves the wire format unchanged.
 */
namespace CALREFEN.Referencing
{
    using System;
    using System.Runtime.Serialization;
    using CALREFEN.Common.Constants;
    using CALREFEN.Common.Data;
    using CALREFEN.Common.Reflection;

    [DataContract(Name = "AutoIntegrationTimeUpdateEventArgs")]
    [ReflectionKnownType]
    public class AutoIntegrationTimeUpdateEventArgs : EventArgs
    {
        [DataMember(Name = "Spectrum")]
        public Spectrum Spectrum { get; set; }

        [DataMember(Name = "ProcessControllerName")]
        public string ProcessControllerName { get; set; }

        public AutoIntegrationTimeUpdateEventArgs(Spectrum spectrum, string processControllerName)
        {
            this.Spectrum = spectrum;
            this.ProcessControllerName = processControllerName;
        }

        public AutoIntegrationTimeUpdateEventArgs()
        {
        }
    }

    [DataContract(Name = "AutoIntegrationTimeAtomicResult")]
    [ReflectionKnownType]
    public class AutoIntegrationTimeAtomicResult
    {
        [DataMember]
        public SpectralMeasurementChannelType ChannelType { get; set; }

        [DataMember]
        public SpectralRange Range { get; set; }

        [DataMember]
        public double IntegrationTimeMs { get; set; }

        public AutoIntegrationTimeAtomicResult()
        {
        }
    }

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
            this.MeasurementUnitName = measurementUnitName;
            // Three-state outcome: an OperationCanceledException (or any subclass) gives null, no
            // exception gives true and any other exception gives false; for example, a
            // TimeoutException yields Success = false.
            this.Success = (exception is OperationCanceledException ? (bool?)null : exception == null);
            if (exception != null)
            {
                // GetBaseException follows InnerException to the innermost exception, so a wrapped
                // fault reports its root message; a cancellation also sets a message here even
                // though Success is null.
                this.ErrorMessage = exception.GetBaseException().Message;
            }
        }

        public AutoIntegrationTimeFinishedEventArgs()
        {
        }
    }

    [DataContract(Name = "ReferenceUpdatedEventArgs")]
    [ReflectionKnownType]
    public class ReferenceUpdatedEventArgs : EventArgs
    {
        [DataMember]
        public ReferenceMeasurementResultBase UpdatedReference { get; private set; }

        [DataMember]
        public bool WasLoaded { get; private set; }

        public ReferenceUpdatedEventArgs(ReferenceMeasurementResultBase referenceMeasurementResult, bool wasLoaded)
        {
            this.UpdatedReference = referenceMeasurementResult;
            this.WasLoaded = wasLoaded;
        }
    }
}
