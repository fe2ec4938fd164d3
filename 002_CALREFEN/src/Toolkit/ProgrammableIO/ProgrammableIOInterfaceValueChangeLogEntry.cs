/*
 * Data contract for one logged change of IO values: the access mode as a FileAccess value, its
 * time, and the values as name–value pairs, with private setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.ProgrammableIO
{
    [DataContract]
    public class ProgrammableIOInterfaceValueChangeLogEntry
    {
        [DataMember]
        public FileAccess ChangeMode { get; private set; }

        [DataMember]
        public DateTime Timestamp { get; private set; }

        [DataMember]
        public List<KeyValuePair<string, object>> ValuesByMappingName { get; private set; }
    }
}
