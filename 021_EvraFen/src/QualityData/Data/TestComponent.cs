/*
 * Describes one tested component by identity, part numbers and revisions; the two-argument
 * constructor sets only identifier and name.
 */
namespace EvraFen.QualityData.Data 
{
    public class TestComponent : ITestComponent
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string MaterialNumber { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareRevision { get; set; }
        public string ElectronicRevision { get; set; }
        public string FirmwareVersion { get; set; }


        public TestComponent()
            : this(null, null)
        {
        }

        public TestComponent(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }


        /// <summary>
        /// Null fields become empty text in the concatenation, so missing values show as empty
        /// segments between separators.
        /// </summary>
        public override string ToString()
        {
            return "[" + Identifier + "] " + Name + " | " + MaterialNumber + " | " + SerialNumber;
        }
    }
}
