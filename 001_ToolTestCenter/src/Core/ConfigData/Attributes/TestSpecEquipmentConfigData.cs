/*
 * Immutable equipment record holding an equipment id, an identifier, a name and a certificate
 * string, all set once through the constructor.
 */
namespace Tool.TestCenter.Core.ConfigData.Attributes
{
    public class TestSpecEquipmentConfigData
    {
        public TestSpecEquipmentConfigData(string equipmentId,
            string identifier,
            string name,
            string certificate)
        {
            EquipmentId = equipmentId;

            Identifier = identifier;
            Name = name;
            Certificate = certificate;
        }

        public string EquipmentId { get; }
        public string Identifier { get; }
        public string Name { get; }
        public string Certificate { get; }
    }
}
