using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Container for chamber pattern settings
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Name = "ChamberPatternSettingList")]
    [System.Xml.Serialization.XmlRoot("ChamberPatternSettingList")]
    // ReSharper disable once InconsistentNaming
    public class ChamberPatternSettingList : ComponentCollection<ChamberPatternSetting>
    {
    }
}
