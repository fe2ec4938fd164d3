/*
 * Test entry that also carries an integer INI section number.
 */
namespace EvraFen.QualityData.IniFileData
{
    public class TestDataIni : Data.TestData
    {
        public int IniSection { get; set; }
    }
}
