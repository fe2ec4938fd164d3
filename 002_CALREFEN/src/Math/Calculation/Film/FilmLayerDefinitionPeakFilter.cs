using System;
using System.ComponentModel;

namespace CALREFEN.Math.Calculation.Film
{
    /// <summary>
    /// AllowedPeak
    /// </summary>
    public enum FilmLayerDefinitionPeakFilter
    {
        /// <summary>
        /// find Peak with max intensity
        /// </summary>
        [Description("FilmLayerDefinitionPeakFilter_MaxIntensity")]
        MaxIntensity = 0,

        /// <summary>
        /// find Peak thats maximum is located closest to minimum thickness
        /// </summary>
        [Description("FilmLayerDefinitionPeakFilter_MinThickness")]
        MinThickness = 1,

        /// <summary>
        /// find Peak thats maximum is located closest to maximum thickness
        /// </summary>
        [Description("FilmLayerDefinitionPeakFilter_MaxThickness")]
        MaxThickness = 2,
    }
}
