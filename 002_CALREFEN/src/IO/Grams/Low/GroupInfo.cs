using System;
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.IO.Grams.Low
{
    ///<summary>
    /// The structure is used for collecting the group information from the
    /// leading empty subfile of each group.
    ///</summary>
    struct GroupInfo
    {
        internal string File;
        internal string Comment;
        internal string Origin;
        internal string Time;
        internal uint Scans;
        internal string AspectUnitX;
        internal SpectrumType Normalization;
        internal string AspectUnitZ;
        internal bool Zused;
        internal bool Zequi;
        internal bool Zordered;
        internal bool Xused;
        internal bool Xcommon;
        internal bool Xequi;
        /// <summary>
        /// A default GroupInfo leaves this null, and copies of the struct share one list. Create it
        /// once before adding log lines.
        /// </summary>
        internal List<string> LogBlock;
        internal DateTime DTime;
        internal uint LogBlockOffset;
    }
}
