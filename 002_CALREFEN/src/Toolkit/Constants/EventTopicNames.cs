/*
 * Collects the topic strings used to publish and subscribe to application events. Publishers and
 * subscribers match on the exact text, not on the constant's name, and several texts differ from
 * their names. Most topics use the ApplicationController prefix; a few use ProcessController.
 */
namespace CALREFEN.Toolkit.Constants
{
    public class EventTopicNames
    {
        public const string SystemEvent = "topic://ApplicationController/SystemEvent";
        public const string DataAvailable = "topic://ApplicationController/DataAvailable";
        public const string ProcessControllerStateChanged = "topic://ApplicationController/ProcessControllerStateChanged";
        public const string ProcessControllerCanStartChanged = "topic://ApplicationController/ProcessControllerCanStartChanged";
        public const string ProcessControllerStartStop = "topic://ApplicationController/ProcessControllerStartStop";

        public const string EquipmentParametersChanged = "topic://ApplicationController/EquipmentParametersChanged";
        public const string EquipmentParametersChangeRequest = "topic://ApplicationController/EquipmentParametersChangeRequest";
        /// <summary>
        /// The text ends in Requested, not Request, so code comparing raw topic strings must use
        /// this exact value.
        /// </summary>
        public const string ReferenceMeasurementRequest = "topic://ApplicationController/ReferenceMeasurementRequested";
        public const string ReferenceMeasurementFinished = "topic://ApplicationController/ReferenceMeasurementFinished";
        public const string ProductChangeRequest = "topic://ApplicationController/ProductChangeRequest";
        public const string SequenceChangeRequest = "topic://ApplicationController/SequenceChangeRequest";
        /// <summary>
        /// The text names MethodChanged rather than ProductChanged.
        /// </summary>
        public const string ProductChanged = "topic://ApplicationController/MethodChanged";
        public const string ProductViewChanged = "topic://ApplicationController/ProductViewChanged";
        /// <summary>
        /// Published under the text DeviceInitializedStateChanged.
        /// </summary>
        public const string MeasurementUnitInitializedStateChanged = "topic://ApplicationController/DeviceInitializedStateChanged";
        /// <summary>
        /// The text reverses the word order to RequestCalibration.
        /// </summary>
        public const string CalibrationRequest = "topic://ApplicationController/RequestCalibration";
        public const string CalibrationStarted = "topic://ApplicationController/CalibrationStarted";
        /// <summary>
        /// Holds its own text, distinct from CalibrationStarted, so subscribers can tell the two
        /// events apart.
        /// </summary>
        public const string CalibrationFinished = "topic://ApplicationController/CalibrationFinished";
        public const string GuiStartTrigger = "topic://ApplicationController/GuiStartTrigger";
        public const string TriggerSequenceViaOPC = "topic://ApplicationController/TriggerSequenceViaOPC";
        public const string StatusChannelDataAvailable = "topic://ApplicationController/StatusChannelDataAvailable";
        /// <summary>
        /// InputRequested and InputResponded are separate topics from InputRequestAdded and
        /// InputResponseReceived further down.
        /// </summary>
        public const string InputRequested = "topic://ApplicationController/InputRequested";
        public const string InputResponded = "topic://ApplicationController/InputResponded";
        public const string SystemInformationAvailable = "topic://ApplicationController/SystemInformationAvailable";
        public const string ServiceStateChanged = "topic://ApplicationController/ServiceStateChanged";
        public const string RunStateChanged = "topic://ApplicationController/RunStateChanged";
        public const string RunInformationChanged = "topic://ApplicationController/RunInformationChanged";
        public const string InputRequestAdded = "topic://ApplicationController/InputRequestAdded";
        /// <summary>
        /// The text drops the Input prefix and reads ResponseReceived.
        /// </summary>
        public const string InputResponseReceived = "topic://ApplicationController/ResponseReceived";
        public const string SaveSystemConfiguration = "topic://ApplicationController/SaveSystemConfiguration";
        public const string ApplicationConfigurationChanged = "topic://ApplicationController/ApplicationConfigurationChanged";
        /// <summary>
        /// This topic and the next one use the ProcessController prefix rather than
        /// ApplicationController.
        /// </summary>
        public const string MeasurementGroupStarted = "topic://ProcessController/MeasurementGroupStarted";
        public const string MeasurementGroupStopped = "topic://ProcessController/MeasurementGroupStopped";
        public const string ApplicationControllerInitialized = "topic://ApplicationController/ApplicationControllerInitialized";
        public const string ReinforceEquipmentParamterChangeRequest = "topic://ProcessController/ReinforceEquipmentParamterChangeRequestpublic";
    }
}
