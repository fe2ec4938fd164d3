/*
 * Chooses Latest, Average, Minimum or Maximum as a cross-section value, each with Description and
 * ShortName strings. Latest is 0 and therefore the default, and the members take values 0 to 3 in
 * declaration order.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum CrossSectionValueKind
    {
        [Description("CrossSectionValueKind_Latest")]
        [ShortName("CrossSectionValueKind_Latest_Short")]
        Latest,
        [Description("CrossSectionValueKind_Average")]
        [ShortName("CrossSectionValueKind_Average_Short")]
        Average,
        [Description("CrossSectionValueKind_Minimum")]
        [ShortName("CrossSectionValueKind_Minimum_Short")]
        Minimum,
        [Description("CrossSectionValueKind_Maximum")]
        [ShortName("CrossSectionValueKind_Maximum_Short")]
        Maximum,
    }
}
