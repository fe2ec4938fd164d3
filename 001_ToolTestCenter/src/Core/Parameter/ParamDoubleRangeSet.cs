/*
 * Holds six optional double limits, each carrying a TestSpecParamRangeSetItem attribute that names
 * its table entry; because they are nullable, any of them can be left unset.
 */
using Tool.TestCenter.Core.ConfigData.Attributes;

namespace Tool.TestCenter.Core.Parameter
{
    public class ParamDoubleRangeSet
    {
        [TestSpecParamRangeSetItem(Table = "max")]
        public double? Max { get; set; }

        [TestSpecParamRangeSetItem(Table = "maxJ")]
        public double? MaxJ { get; set; }

        [TestSpecParamRangeSetItem(Table = "max1")]
        public double? Max1 { get; set; }

        [TestSpecParamRangeSetItem(Table = "min1")]
        public double? Min1  { get; set; }

        [TestSpecParamRangeSetItem(Table = "minJ")]
        public double? MinJ { get; set; }

        [TestSpecParamRangeSetItem(Table = "min")]
        public double? Min { get; set; }

    }
}
