/*
 * Records one item of test equipment; the second constructor argument goes to EquipmentName, and
 * other fields start null.
 */
namespace EvraFen.QualityData.Data 
{
    public class TestEquipment : ITestEquipment
    {
        public string Identifier { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentTypeNumber { get; set; }
        public string EquipmentIdentNumber { get; set; }


        public TestEquipment()
            : this(null, null)
        {
        }

        public TestEquipment(string identifier, string name)
        {
            Identifier = identifier;
            EquipmentName = name;
        }


        /// <summary>
        /// Null fields appear as empty segments between the separators.
        /// </summary>
        public override string ToString()
        {
            return "[" + Identifier + "] " + EquipmentName + " | " + EquipmentTypeNumber + " | " + EquipmentIdentNumber;
        }
    }
}
