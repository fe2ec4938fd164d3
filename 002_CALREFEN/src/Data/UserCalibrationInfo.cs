/*
 * Holds the serializable state of a user calibration: whether it can run, when it last ran, and
 * its state, which the extension maps to a tolerance level.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Data
{
    [DataContract]
    public class UserCalibrationInfo
    {
        [DataMember]
        public bool CanExecute { get; set; }

        [DataMember]
        public System.DateTime? LastExecutionTime { get; set; }
        
        [DataMember]
        public UserCalibrationState State { get; set; }
    }

    public static class UserCalibrationStateExtensions
    {
        /// <summary>
        /// None maps to Invalid and Ok to InTolerance; any other value throws
        /// ArgumentOutOfRangeException, so each new enum member needs a case here.
        /// </summary>
        public static ToleranceLevel ToToleranceLevel(this UserCalibrationState m)
        {
            switch (m)
            {
                case UserCalibrationState.None:  return ToleranceLevel.Invalid;
                case UserCalibrationState.Ok:    return ToleranceLevel.InTolerance;

                default: throw new System.ArgumentOutOfRangeException(nameof(m), m, null);
            }
        }
    }
}
