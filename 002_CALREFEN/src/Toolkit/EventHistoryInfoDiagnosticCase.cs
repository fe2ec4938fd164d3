/*
 * Diagnostic result summarising an event history as a total entry count and the count still
 * unacknowledged. Clone copies Id, Header, State and TimeStamp from the base plus both counts.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class EventHistoryInfoDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            return new EventHistoryInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                NumberOfEntries = NumberOfEntries,
                NumberOfUnacknowledgedEntries = NumberOfUnacknowledgedEntries
            };
        }

        #endregion

        #region Properties

        [DataMember]
        public int NumberOfEntries { get; set; }

        /// <summary>
        /// Both counts default to zero until set.
        /// </summary>
        [DataMember]
        public int NumberOfUnacknowledgedEntries { get; set; }

        #endregion
    }
}
