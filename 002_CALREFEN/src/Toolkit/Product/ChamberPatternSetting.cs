using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Defines settings related to a chamber and how a patten for this chamber should be defined 
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class ChamberPatternSetting
    {
        /// <summary>
        /// The name of the pattern
        /// </summary>
        [System.Xml.Serialization.XmlElement("Name")]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Defines a list of possible pattern sequences 
        /// </summary>
        [System.Xml.Serialization.XmlElement("PatternSequences")]
        [DataMember]
        public PatternSequenceList PatternSequences { get; set; }

        /// <summary>
        /// Identifies which sequence has been selected
        /// </summary>
        [System.Xml.Serialization.XmlElement("SelectedPatternSequence")]
        [DataMember]
        public string SelectedPatternSequence { get; set; }

        /// <summary>
        /// Starts with an empty sequence list so the list is not null after construction with this
        /// constructor.
        /// </summary>
        public ChamberPatternSetting()
        {
            PatternSequences = new PatternSequenceList();
        }
    }
}
