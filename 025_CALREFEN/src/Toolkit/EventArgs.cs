/*
 * Defines the argument objects passed with process controller, reference measurement, product,
 * configuration, result and measurement-unit notifications. Most derive from
 * ProcessControllerEventArgs and pass the controller name to its constructor.
 * ProcessControllerStateChangedEventArgs, ApplicationConfigurationChangedEventArgs and
 * ProductViewChangedArgs derive from EventArgs directly; two of them store the controller name
 * themselves. Only properties marked DataMember belong to a type's data contract. Most properties
 * are set once in the constructor and have private setters, so the arguments stay fixed while they
 * are passed from handler to handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Names the measurement unit and the kind of reference measurement being requested; both are
    /// fixed at construction.
    /// </summary>
    [DataContract]
    public class ReferenceMeasurementRequestEventArgs : ProcessControllerEventArgs
    {
        public ReferenceMeasurementRequestEventArgs(string processControllerName, string measurementUnitName, ReferenceMeasurementType measurementType) : base(processControllerName)
        {
            ReferenceMeasurementType = measurementType;
            MeasurementUnitName = measurementUnitName;
        }
        [DataMember]
        public ReferenceMeasurementType ReferenceMeasurementType { get; private set; }
        [DataMember]
        public string MeasurementUnitName { get; private set; }
    }

    /// <summary>
    /// Extends the request type, so a finished notification repeats the controller, unit and
    /// measurement type of the request and adds the results.
    /// </summary>
    [DataContract]
    public class ReferenceMeasurementFinishedEventArgs : ReferenceMeasurementRequestEventArgs
    {
        /// <summary>
        /// Unlike the inherited members, this property has a public setter and no DataMember, so it
        /// is not part of the data contract.
        /// </summary>
        public IEnumerable<ReferenceMeasurementResultBase> ReferenceMeasurementResult { get; set; }
        public ReferenceMeasurementFinishedEventArgs(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, IEnumerable<ReferenceMeasurementResultBase> referenceMeasurementResult) 
            : base(processControllerName, measurementUnitName, referenceMeasurementType)
        {
            ReferenceMeasurementResult = referenceMeasurementResult;
        }
    }

    /// <summary>
    /// EventManager passes this same argument type for both a product change request and a
    /// completed product change.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ProductChangeEventArgs : ProcessControllerEventArgs
    {
        public ProductChangeEventArgs(string processControllerName, IProductDefinition product) : base(processControllerName)
        {
            Product = product;
        }
        [DataMember]
        public IProductDefinition Product { get; private set; }
    }

    [DataContract]
    [ReflectionKnownType]
    public class EquipmentParametersChangeEventArgs : ProcessControllerEventArgs
    {
        public EquipmentParametersChangeEventArgs(string processControllerName, SystemEquipmentParameter equipmentParameters) : base(processControllerName)
        {
            EquipmentParameters = equipmentParameters;
        }
        [DataMember]
        public SystemEquipmentParameter EquipmentParameters { get; private set; }
    }

    [DataContract]
    [ReflectionKnownType]
    public class ProcessControllerStartStopEventArgs : ProcessControllerEventArgs
    {
        public ProcessControllerStartStopEventArgs(bool isRunning, Exception exception, string processControllerName) : base(processControllerName)
        {
            IsRunning = isRunning;
            UnhandledException = exception;
        }
        [DataMember]
        public bool IsRunning { get; protected set; }
        /// <summary>
        /// Only IsRunning is a DataMember, so the exception stays out of the data contract; the
        /// protected setters let derived types change both values.
        /// </summary>
        public Exception UnhandledException { get; protected set; }
    }

    /// <summary>
    /// Derives from EventArgs rather than ProcessControllerEventArgs, so it keeps its own
    /// ProcessControllerName; both states are plain strings.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ProcessControllerStateChangedEventArgs : EventArgs
    {
        public ProcessControllerStateChangedEventArgs(string sourceState, string destinationState, string processControllerName)
        {
            SourceState = sourceState;
            DestinationState = destinationState;
            ProcessControllerName = processControllerName;
        }
        [DataMember]
        public string SourceState { get; private set; }
        [DataMember]
        public string DestinationState { get; private set; }
        [DataMember]
        public string ProcessControllerName { get; protected set; }
    }

    /// <summary>
    /// Carries no DataContract attribute, unlike ResultAvailableEventArgs, which marks its
    /// ResultCluster as a DataMember.
    /// </summary>
    public class EvaluatedResultAvailableEventArgs : ProcessControllerEventArgs
    {
        public EvaluatedResultAvailableEventArgs(string processControllerName, ResultCluster results) : base(processControllerName)
        {
            Results = results;
        }

        public ResultCluster Results { get; private set; }
    }

    public class RawResultAvailableEventArgs : ProcessControllerEventArgs
    {
        public RawResultAvailableEventArgs(string processControllerName, ResultCluster results) : base(processControllerName)
        {
            Results = results;
        }

        public ResultCluster Results { get; private set; }
    }

    public class StatusChannelDataAvailableEventArgs : ProcessControllerEventArgs
    {
        public StatusChannelDataAvailableEventArgs(string processControllerName, StatusChannelData data) : base(
            processControllerName)
        {
            Data = data;
        }

        /// <summary>
        /// Get-only, so it can be assigned only in the constructor.
        /// </summary>
        public StatusChannelData Data { get; }
    }

    [DataContract]
    [ReflectionKnownType]
    public class ResultAvailableEventArgs : ProcessControllerEventArgs
    {
        public ResultAvailableEventArgs(string processControllerName, ResultCluster results) : base(processControllerName)
        {
            Results = results;
        }

        [DataMember]
        public ResultCluster Results { get; private set; }
    }

    public class ApplicationConfigurationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries a whole configuration section and no controller name.
        /// </summary>
        public ApplicationConfigurationChangedEventArgs(ConfigurationSection configuration)
        {
            Configuration = configuration;
        }
        
        public ConfigurationSection Configuration { get; private set; }
    }

    [DataContract]
    [ReflectionKnownType]
    public class ProductViewChangedArgs : EventArgs
    {
        /// <summary>
        /// The constructor takes the controller name first, although it assigns the view name
        /// first.
        /// </summary>
        public ProductViewChangedArgs(string processControllerName, string selectedViewName)
        {
            SelectedViewName = selectedViewName;
            ProcessControllerName = processControllerName;
        }

        [DataMember]
        public string SelectedViewName { get; private set; }
        
        [DataMember]
        public string ProcessControllerName { get; private set; }
    }

    [DataContract]
    [ReflectionKnownType]
    public class ProcessControllerMeasurementGroupEventArgs : ProcessControllerEventArgs
    {
        /// <summary>
        /// CycleId is an unsigned 64-bit cycle number that travels with the group info for both the
        /// start and the stop of a group.
        /// </summary>
        public ProcessControllerMeasurementGroupEventArgs(string processControllerName, ulong cycleId, GroupInfoBase groupInfo) : base(processControllerName)
        {
            CycleId = cycleId;
            GroupInfo = groupInfo;
        }

        [DataMember]
        public ulong CycleId { get; private set; }

        [DataMember]
        public GroupInfoBase GroupInfo { get; private set; }
        
    }

    [DataContract]
    [ReflectionKnownType]
    public class MeasurementUnitInitializedStateChangedEventArgs : ProcessControllerEventArgs
    {
        /// <summary>
        /// Both properties have public setters, so any handler can change the values that later
        /// handlers see.
        /// </summary>
        [DataMember]
        public string MeasurementUnitName { get; set; }

        [DataMember]
        public bool Initialied { get; set; }

        public MeasurementUnitInitializedStateChangedEventArgs(string processControllerName, string measurementUnitName, bool initialied) : base(processControllerName)
        {
            MeasurementUnitName = measurementUnitName;
            Initialied = initialied;
        }
    }
}
