/*
 * Peak filter choices for film layer definitions, numbered 0 to 2 in declaration order. Each
 * Description carries a string of the form TypeName_MemberName.
 */
using System;
using System.ComponentModel;
using CALREFEN.Babel;
using CALREFEN.Extensions;

namespace CALREFEN.Math.Calculation.Film
{
    public enum FilmLayerDefinitionPeakFilter
    {
        [Description("FilmLayerDefinitionPeakFilter_MaxIntensity")]
        MaxIntensity,
        [Description("FilmLayerDefinitionPeakFilter_MinThickness")]
        MinThickness,
        [Description("FilmLayerDefinitionPeakFilter_MaxThickness")]
        MaxThickness
    }
}
