/*
 * Diagnostic result of a test run on the device identified by DeviceId, holding its check-list
 * entries.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class DeviceTestDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            // Entries are cloned one by one into a new collection, so editing the copy leaves the
            // original list alone; a null list stays null.
            return new DeviceTestDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                Entries = Entries != null ? new CheckListEntryCollection(Entries.Select(x => x.Clone())) : null,
                DeviceId = DeviceId
            };
        }

        #endregion

        #region Properties

        [DataMember]
        public CheckListEntryCollection Entries { get; set; }

        [DataMember]
        public Guid DeviceId { get; set; }

        #endregion
    }
}
