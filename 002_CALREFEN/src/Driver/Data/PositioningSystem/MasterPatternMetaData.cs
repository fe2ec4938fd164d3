/*
 * Data-contract settings for a master pattern: load-based and auto-fit flags plus two line speed
 * values.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    
    [DataContract]
    public class MasterPatternMetaData
    {
        [DataMember]
        public bool LoadBased { get; set; }
        [DataMember]
        public bool AutoFit { get; set; }
        [DataMember]
        public double LineSpeed { get; set; }
        [DataMember]
        public double AdjustToLineSpeed { get; set; }
    }
}
