/*
 * Diagnostic result for measurement history storage, with current and maximum size and current and
 * maximum queue length. Clone copies Id, Header, State and TimeStamp from the base plus all four
 * figures.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class MeasurementHistoryInfoDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            return new MeasurementHistoryInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                MaxSize = MaxSize,
                CurrentSize = CurrentSize,
                CurrentQueueLength = CurrentQueueLength,
                MaxQueueLength = MaxQueueLength
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sizes use long, queue lengths use int; all default to zero.
        /// </summary>
        [DataMember]
        public long MaxSize { get; set; }

        [DataMember]
        public long CurrentSize { get; set; }

        [DataMember]
        public int CurrentQueueLength { get; set; }

        [DataMember]
        public int MaxQueueLength { get; set; }

        #endregion
    }
}
