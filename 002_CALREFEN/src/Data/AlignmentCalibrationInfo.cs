using CALREFEN.Common.Extensions;
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Data
{
    [DataContract]
    public class AlignmentCalibrationInfo
    {
        /// <summary>
        /// True if the accompany file is ready for execution.
        /// </summary>
        [DataMember]
        public bool CanExecute { get; set; }
        /// <summary>
        /// DateTime of the last execution or null, if previous execution not known.
        /// </summary>
        [DataMember]
        public DateTime? LastExecutionTime { get; set; }
        /// <summary>
        /// The result of the latest execution.
        /// </summary>
        [DataMember]
        public AlignmentCalibrationState State { get; set; }
    }

    public static class AlignmentCalibrationStateExtensions
    {
        /// <summary>
        /// Maps only Ok and None; any other state throws, so a new state needs a case here.
        /// </summary>
        public static ToleranceLevel ToToleranceLevel(this AlignmentCalibrationState m)
        {
            switch (m)
            {
                case AlignmentCalibrationState.Ok:
                    return ToleranceLevel.Ok;
                case AlignmentCalibrationState.None:
                    return ToleranceLevel.NotSet;
                default:
                    throw new ArgumentOutOfRangeException(nameof(m), m, null);
            }
        }
    }
}
