/*
 * Two-way choice between MeasurementPoints and Results, each with Description, ShortName and Help
 * strings. MeasurementPoints is 0, so an unset field holds it.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum CrossSectionChaining
    {
        [Description("CrossSectionChaining_MeasurementPoints")]
        [ShortName("CrossSectionChaining_MeasurementPoints_Short")]
        [Help("CrossSectionChaining_MeasurementPoints_Help")]
        MeasurementPoints,
        [Description("CrossSectionChaining_Results")]
        [ShortName("CrossSectionChaining_Results_Short")]
        [Help("CrossSectionChaining_Results_Help")]
        Results,
    }
}
