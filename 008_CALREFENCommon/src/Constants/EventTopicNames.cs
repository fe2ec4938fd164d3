namespace CALREFEN.Common.Constants
{
    /// <summary>
    /// Topic strings are the only link between publishers and subscribers, so changing a value
    /// breaks every subscriber that still uses the old string, even though the constant name stays
    /// the same.
    /// </summary>
    public class EventTopicNames
    {
        public const string SystemEvent = "topic://ApplicationController/SystemEvent";

        public const string DataAvailable = "topic://ApplicationController/DataAvailable";

        // Fired when the state of any process controller in isp changed
        public const string ProcessControllerStateChanged = "topic://ApplicationController/ProcessControllerStateChanged";

        public const string ProcessControllerStartStop = "topic://ApplicationController/ProcessControllerStartStop";

        public const string EquipmentParametersChanged = "topic://ApplicationController/EquipmentParametersChanged";

        public const string EquipmentParametersChangeRequest = "topic://ApplicationController/EquipmentParametersChangeRequest";

        // Fired when any ReferenceMeasurementRequest should be done
        public const string ReferenceMeasurementRequest = "topic://ApplicationController/ReferenceMeasurementRequested";

        // Fired when a ReferenceMeasurement is finished by ProcessController
        public const string ReferenceMeasurementFinished = "topic://ApplicationController/ReferenceMeasurementFinished";

        // Fired when any Product should be changed
        public const string ProductChangeRequest = "topic://ApplicationController/ProductChangeRequest";

        // Fired when any Sequence should be changed
        public const string SequenceChangeRequest = "topic://ApplicationController/SequenceChangeRequest";

        /// <summary>
        /// The constant is named ProductChanged but its topic string ends in MethodChanged;
        /// subscribers match on the string, not the name.
        /// </summary>
        public const string ProductChanged = "topic://ApplicationController/MethodChanged";

        // Fired when the ProductView in ProcessController should be changed
        public const string ProductViewChanged = "topic://ApplicationController/ProductViewChanged";

        // Fired when the initialized state of any device in isp is changing
        public const string MeasurementUnitInitializedStateChanged = "topic://ApplicationController/DeviceInitializedStateChanged";

        // Fired when any device should should be calibrated
        public const string CalibrationRequest = "topic://ApplicationController/RequestCalibration";

        // Fired when calibration started
        public const string CalibrationStarted = "topic://ApplicationController/CalibrationStarted";

        // Fired when calibration finished
        public const string CalibrationFinished = "topic://ApplicationController/CalibrationFinished";

        //Fired when the start button in GUI is clicked.
        public const string GuiStartTrigger = "topic://ApplicationController/GuiStartTrigger";

        //Fired when the "Trigger" command was called in ProcessController
        public const string TriggerSequenceViaOPC = "topic://ApplicationController/TriggerSequenceViaOPC";

        // publishes channel data for status processes (requires a static variable DataReference for static status channels and a dynmic data reference (before activation by ref measuremnt))
        public const string StatusChannelDataAvailable = "topic://ApplicationController/StatusChannelDataAvailable";

        // Fired when a InputRequest needed
        public const string InputRequested = "topic://ApplicationController/InputRequested";

        // Fired when a input response is supplied
        public const string InputResponded = "topic://ApplicationController/InputResponded";

        // Fired when system information is available (ProcessAutomationController collected from devices)
        public const string SystemInformationAvailable = "topic://ApplicationController/SystemInformationAvailable";

        public const string ServiceStateChanged = "topic://ApplicationController/ServiceStateChanged";

        public const string RunStateChanged = "topic://ApplicationController/RunStateChanged";

        public const string RunInformationChanged = "topic://ApplicationController/RunInformationChanged";
        public const string SaveSystemConfiguration = "topic://ApplicationController/SaveSystemConfiguration";
        public const string ApplicationConfigurationChanged = "topic://ApplicationController/ApplicationConfigurationChanged";

        /// <summary>
        /// These two topics use the ProcessController path, not ApplicationController.
        /// </summary>
        public const string MeasurementGroupStarted = "topic://ProcessController/MeasurementGroupStarted";
        public const string MeasurementGroupStopped = "topic://ProcessController/MeasurementGroupStopped";
        public const string ApplicationControllerInitialized = "topic://ApplicationController/ApplicationControllerInitialized";
        /// <summary>
        /// The topic string keeps "Paramter" and the trailing "public" exactly as written;
        /// publishers and subscribers must use it unchanged.
        /// </summary>
        public const string ReinforceEquipmentParamterChangeRequest = "topic://ProcessController/ReinforceEquipmentParamterChangeRequestpublic";

        public const string INIT = "event://CalraLin.Positioning/INIT";
        public const string ERROR = "event://CalraLin.Positioning/ERROR";

    }
}
