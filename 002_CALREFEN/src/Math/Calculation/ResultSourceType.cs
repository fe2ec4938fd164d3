/*
 * Names where a result comes from. The data contract and XML names are the decimal digits of each
 * value, so ProcessController is written as "0" and EstimatedTableImport as "5".
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation
{
    [DataContract(Name = "ResultSourceType")]
    [XmlRoot("ResultSourceType")]
    public enum ResultSourceType
    {
        [XmlEnum("0")]
        [EnumMember(Value = "0")]
        ProcessController = 0,

        [XmlEnum("1")]
        [EnumMember(Value = "1")]
        Signal = 1,

        [XmlEnum("2")]
        [EnumMember(Value = "2")]
        DatabaseImport = 2,

        [XmlEnum("3")]
        [EnumMember(Value = "3")]
        ComputedResult = 3,

        [XmlEnum("4")]
        [EnumMember(Value = "4")]
        Annotation = 4,

        [XmlEnum("5")]
        [EnumMember(Value = "5")]
        EstimatedTableImport = 5,

        // Names the views use: calculations and their outputs come from the process controller,
        // inputs are signals.
        Calculation = ProcessController,
        /// <summary>
        /// Output, Result and Calculation all share 0 with ProcessController, so ToString on 0 may
        /// return any of these names.
        /// </summary>
        Output = ProcessController,
        Input = Signal,
        Database = DatabaseImport,
        Result = ProcessController,
        Imported = DatabaseImport
    }
}
