/*
 * Two-way mapping choice: Actual, which is 0 and the default, or Nominal. Each member has
 * Description, ShortName and Help strings.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum LoadResultMappingMode
    {
        [Description("LoadResultMappingMode_Actual")]
        [ShortName("LoadResultMappingMode_Actual_Short")]
        [Help("LoadResultMappingMode_Actual_Help")]
        Actual,
        [Description("LoadResultMappingMode_Nominal")]
        [ShortName("LoadResultMappingMode_Nominal_Short")]
        [Help("LoadResultMappingMode_Nominal_Help")]
        Nominal,
    }
}
