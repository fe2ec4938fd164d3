/*
 * Holds the string names of process controller events and states; code matches on these values,
 * and some event values differ from their constant names.
 */
namespace CALREFEN.Toolkit.Constants
{
    public class ProcessControllerEvents
    {
        public const string OnStart = "OnStart";

        public const string OnStop = "OnStop";
 
        /// <summary>
        /// The value reads OnCalibrateExternal, not the constant's own name.
        /// </summary>
        public const string OnAutomaticReferenceMeasurement = "OnCalibrateExternal";
 
        /// <summary>
        /// The value reads OnCalibrateTriggered.
        /// </summary>
        public const string OnTriggeredReferenceMeasurement = "OnCalibrateTriggered";

        public const string OnCalibrationFinished = "OnCalibrationFinished";

        public const string OnStartTrigger = "OnStartTrigger";
 
        /// <summary>
        /// The value drops the Completed suffix of the constant name.
        /// </summary>
        public const string OnSetEquipmentParametersCompleted = "OnSetEquipmentParameters";

        public const string OnError = "OnError";
    }

    public class ProcessControllerStates
    {
        public const string Ready = "Ready";

        public const string Measuring = "Measuring";

        public const string Error = "Error";
 
        public const string AutomaticReferenceMeasurement = "AutomaticReferenceMeasurement";
 
        public const string TriggeredReferenceMeasurement = "TriggeredReferenceMeasurement";

        public const string Stopped = "Stopped";

        public const string SetEquipmentParameters = "SetEquipmentParameters";

        public const string SuperStateMeasuring = "SuperStateMeasuring";
    }
}
